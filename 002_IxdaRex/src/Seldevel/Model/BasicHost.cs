/*
 * Base host model that stores an id, names and an IP address, and derives display text from them.
 * PreferredName picks the alias, then the address or the host name. FullDisplayName and ToText
 * build longer strings through formatting helpers. IsEmpty and IsSpecialEmptyHost classify the id.
 */
using System;
using System.Net;

namespace Seldevel.Model {
    
    
    public abstract class BasicHost : IHost {

        public static string UnknownHostName;
        
        private string hostName;
        
        /// <summary>
        /// Starts at -1, so a new host reports IsEmpty true but IsSpecialEmptyHost false.
        /// </summary>
        public int HostID {
            get;
            set;
        } = -1;

        
        public BasicHost() {
        }
        
        public string HostName {

            get {
                return this.hostName;
            }
            // Null is stored as string.Empty, so HostName never returns null after an assignment.
            // Before the first assignment it returns the field's default, null.
            set {
                this.hostName = value ?? string.Empty;
            }
        }
        
        public string AliasName {
            get;
            set;
        }
        
        public System.Net.IPAddress IPAddress {
            get;
            set;
        }
        
        /// <summary>
        /// A non-blank alias always wins. With a blank alias and an empty HostName, a non-null
        /// address other than IPAddress.None is returned as text. Otherwise the result falls
        /// through to HostName.
        /// </summary>
        public string PreferredName {
            get {
                if (string.IsNullOrWhiteSpace(this.AliasName))  {
                    if (string.IsNullOrWhiteSpace(HostName) || IxdaRex.RegistrySerializer.IncreaseConfig(HostName, IxdaRex.BuilderResolver.IncreaseConfig(96413))) {
                        if (IPAddress != null) {
                            if (!this.IPAddress.Equals(System.Net.IPAddress.None)) {
                                return this.IPAddress.ToString();
                            }
                        }
                    }

                    return this.HostName;
                }

                return this.AliasName;
            }
        }
        
        public string FullDisplayName {
            get {
                if (!string.IsNullOrEmpty(AliasName)) {
                    return IxdaRex.EmulatorTable.IncreaseConfig(this.AliasName, IxdaRex.BuilderResolver.IncreaseConfig(99364), this.IPAddress.ToString(), IxdaRex.BuilderResolver.IncreaseConfig(99369));
                }

                if (!string.IsNullOrEmpty(HostName))
                {
                    if (IxdaRex.ToolbarDictionary.IncreaseConfig(this.HostName, IxdaRex.BuilderResolver.IncreaseConfig(96413)))
                    {
                        return IxdaRex.EmulatorTable.IncreaseConfig(this.HostName, IxdaRex.BuilderResolver.IncreaseConfig(99364), this.IPAddress.ToString(), IxdaRex.BuilderResolver.IncreaseConfig(99369));
                    }
                }
                
                return this.IPAddress.ToString();
            }
        }

        public override string ToString() {
            return this.PreferredName;
        }
        
        public string ToText() {
            return string.Format(IxdaRex.BuilderResolver.IncreaseConfig(84715), this.HostID.ToString(), this.ToString());
        }
        
        public bool IsSpecialEmptyHost {
            get {
                return 0 == HostID;
            }
        }
        
        /// <summary>
        /// Treats 0 and every negative id as empty, including the -1 default. IsSpecialEmptyHost
        /// narrows this to exactly 0.
        /// </summary>
        public bool IsEmpty() {
            return HostID <= 0;
        }
    }
}
