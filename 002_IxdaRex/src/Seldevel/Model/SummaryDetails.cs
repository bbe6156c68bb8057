/*
 * A bindable copy of a summary's fields that raises PropertyChanged when a setter changes a value.
 * Each setter compares the old and new value, stores the new one, and then invokes a local copy of
 * the handler with a property name taken from BuilderResolver. The PropertyChanged accessors
 * maintain that handler without locks. FromSummary fills a new instance from an ISummary.
 */
namespace Seldevel.Model {
    
    
    [Remoting.ConstructClass(Remoting.ConstructType.All)]
    public class SummaryDetails : ISummaryDetails, System.ComponentModel.INotifyPropertyChanged {

        private bool _isAllTargets;
        
        private string _uniqueID;
        
        private string _name;
        
        private int _dbId = 0;
        
        private string _configurationID;
        
        /// <summary>
        /// Starts null and is only replaced wholesale. The Hosts setter compares list references,
        /// so adding items to the same list raises no notification.
        /// </summary>
        private System.Collections.Generic.List<ISummaryItem> _hosts = null;

        /// <summary>
        /// Backing delegate for PropertyChanged, written only through the compare-exchange loops in
        /// the event accessors.
        /// </summary>
        private System.ComponentModel.PropertyChangedEventHandler propertyChanged = null;

        public SummaryDetails() {
        }
        
        public bool IsAllTargets {
            get {
                return this._isAllTargets;
            }
            set {
                if ((this._isAllTargets != value)) {
                    this._isAllTargets = value;

                    // The handler is copied to a local before the null check. If another thread
                    // unsubscribes between the check and the call, the local copy still holds a
                    // delegate, so no null is invoked.
                    var handler = this.propertyChanged;
                    if ((null != handler)) {
                        handler(this, new System.ComponentModel.PropertyChangedEventArgs(IxdaRex.BuilderResolver.IncreaseConfig(50410)));
                    }
                }
            }
        }
        
        public string UniqueID {
            get {
                return this._uniqueID;
            }
            set {
                // The string setters notify only when ToolbarDictionary.IncreaseConfig(old, new)
                // returns true. Name and ConfigurationID use the same gate.
                if (IxdaRex.ToolbarDictionary.IncreaseConfig(this._uniqueID, value)) {
                    this._uniqueID = value;

                    var handler = this.propertyChanged;
                    if ((null != handler)) {
                        handler(this, new System.ComponentModel.PropertyChangedEventArgs(IxdaRex.BuilderResolver.IncreaseConfig(99372)));
                    }
                }
            }
        }
        
        public string Name {
            get {
                return this._name;
            }
            set {
                if (IxdaRex.ToolbarDictionary.IncreaseConfig(this._name, value)) {
                    this._name = value;

                    var handler = this.propertyChanged;
                    if ((null != handler)) {
                        handler(this, new System.ComponentModel.PropertyChangedEventArgs(IxdaRex.BuilderResolver.IncreaseConfig(5562)));
                    }
                }
            }
        }
        
        public int DbId {
            get {
                return this._dbId;
            }
            set {
                // Assigning the current value raises nothing, including assigning 0 on a new
                // instance.
                if ((this._dbId != value)) {
                    this._dbId = value;

                    var handler = this.propertyChanged;
                    if ((null != handler)) {
                        handler(this, new System.ComponentModel.PropertyChangedEventArgs(IxdaRex.BuilderResolver.IncreaseConfig(99389)));
                    }
                }
            }
        }
        
        public string ConfigurationID {
            get {
                return this._configurationID;
            }
            set {
                if (IxdaRex.ToolbarDictionary.IncreaseConfig(this._configurationID, value)) {
                    this._configurationID = value;

                    var handler = this.propertyChanged;
                    if ((null != handler)) {
                        handler(this, new System.ComponentModel.PropertyChangedEventArgs(IxdaRex.BuilderResolver.IncreaseConfig(99398)));
                    }
                }
            }
        }
        
        public System.Collections.Generic.List<ISummaryItem> Hosts {
            get {
                return this._hosts;
            }
            set {
                if ((this._hosts != value)) {
                    this._hosts = value;

                    var handler = this.propertyChanged;
                    if ((null != handler)) {
                        handler(this, new System.ComponentModel.PropertyChangedEventArgs(IxdaRex.BuilderResolver.IncreaseConfig(67638)));
                    }
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
            // Reads the delegate, builds the combined one, and swaps it in only if the field still
            // holds what was read. If another thread changed the field in the meantime,
            // CompareExchange returns that newer value and the loop retries with it.
            add {
                System.ComponentModel.PropertyChangedEventHandler current = this.propertyChanged;
                System.ComponentModel.PropertyChangedEventHandler previous;
                do {
                    previous = current;
                    current = System.Threading.Interlocked.CompareExchange(ref this.propertyChanged, IxdaRex.DeploymentSettings.IncreaseConfig(
                        global::System.Delegate.Combine(previous, value)), current);
                } while ((current != previous));
            }
            // Same retry loop as add, using Delegate.Remove. Removing a handler that was never
            // added leaves the delegate unchanged.
            remove {
                System.ComponentModel.PropertyChangedEventHandler current = this.propertyChanged;
                System.ComponentModel.PropertyChangedEventHandler previous;
                do {
                    previous = current;
                    current = System.Threading.Interlocked.CompareExchange(ref this.propertyChanged, IxdaRex.DeploymentSettings.IncreaseConfig(
                        global::System.Delegate.Remove(previous, value)), current);
                } while ((current != previous));
            }
        }
        
        /// <summary>
        /// The new instance has no subscribers yet, so the initializer raises no events. Hosts is
        /// assigned rather than copied, so the result shares whatever list summary.Hosts returns.
        /// </summary>
        public static SummaryDetails FromSummary(ISummary summary) {
            return new SummaryDetails {
                        IsAllTargets = summary.IsAllTargets,
                        UniqueID = summary.UniqueID,
                        Name = summary.Name,
                        DbId = summary.DbId,
                        ConfigurationID = summary.ConfigurationID,
                        Hosts = summary.Hosts,
                    };
        }
    }
}
