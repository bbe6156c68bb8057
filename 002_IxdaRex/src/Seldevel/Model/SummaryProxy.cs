/*
 * Client-side proxy for a summary object reached through the Remotable base class. Plain
 * properties hold local copies of the summary's state. Events are forwarded by name with
 * SubscribeEvent and UnsubscribeEvent. Operations such as AddHost, RemoveHost, SetConfigID and
 * SetName pack their arguments into an object array and send them with DoRemoteFunction, under a
 * member name from GetMemberName. Only the Name setter and the methods contact the remote side;
 * the other setters change local copies alone.
 */
namespace Seldevel.Model {
    
    
    [Remoting.ConstructClass(Remoting.ConstructType.Client)]
    public class SummaryProxy : Remoting.Remotable, ISummary, System.IDisposable {
        
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool isAllTargets;
        
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string uniqueID;
        
        private string name;
        
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private int dbId;
        
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string configurationID;
        
        /// <summary>
        /// Starts as an empty list, so Hosts is non-null until a caller assigns null.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private System.Collections.Generic.List<ISummaryItem> hosts = new System.Collections.Generic.List<ISummaryItem>();
        
        public SummaryProxy() {
        }
        
        public System.Collections.Generic.List<ISummaryItem> Hosts {
            get {
                return this.hosts;
            }
            set {
                this.hosts = value;
            }
        }
        
        public bool IsAllTargets {
            get {
                return this.isAllTargets;
            }
            set {
                this.isAllTargets = value;
            }
        }
        
        public string UniqueID {
            get {
                return this.uniqueID;
            }
            set {
                this.uniqueID = value;
            }
        }
        
        /// <summary>
        /// Each event accessor passes the handler and a fixed BuilderResolver key to SubscribeEvent
        /// or UnsubscribeEvent. The add and remove accessors of each event use the same key.
        /// </summary>
        public event IxdaRex.NodeSettings CollectorConfigurationChanged {
            add {
                this.SubscribeEvent(value, IxdaRex.BuilderResolver.IncreaseConfig(98881));
            }
            remove {
                this.UnsubscribeEvent(value, IxdaRex.BuilderResolver.IncreaseConfig(98881));
            }
        }
        
        public event IxdaRex.DirectoryTree CollectorTraceIntervalChanged {
            add {
                this.SubscribeEvent(value, IxdaRex.BuilderResolver.IncreaseConfig(98940));
            }
            remove {
                this.UnsubscribeEvent(value, IxdaRex.BuilderResolver.IncreaseConfig(98940));
            }
        }
        
        public event IxdaRex.DockingPaneManager CollectorStatusChanged {
            add {
                this.SubscribeEvent(value, IxdaRex.BuilderResolver.IncreaseConfig(98999));
            }
            remove {
                this.UnsubscribeEvent(value, IxdaRex.BuilderResolver.IncreaseConfig(98999));
            }
        }
        
        /// <summary>
        /// Assigning Name goes through SetName, so the assignment can trigger a remote call.
        /// </summary>
        public string Name {
            get {
                return this.name;
            }
            set {
                this.SetName(value);
            }
        }
        
        public int DbId {
            get {
                return this.dbId;
            }
            set {
                this.dbId = value;
            }
        }
        
        public string ConfigurationID {
            get {
                return this.configurationID;
            }
            set {
                this.configurationID = value;
            }
        }
        
        /// <summary>
        /// The local ConfigurationID is set before the remote call, so it stays changed even if
        /// DoRemoteFunction throws.
        /// </summary>
        public void SetConfigID(string id) {
            this.ConfigurationID = id;
            string memberName = this.GetMemberName(IxdaRex.BuilderResolver.IncreaseConfig(99044));
            object[] args = IxdaRex.ComponentList.IncreaseConfig(1);
            args[0] = id;
            this.DoRemoteFunction(memberName, args);
        }

        public event IxdaRex.StubResolver TraceHopEvent {
            add {
                this.SubscribeEvent(value, IxdaRex.BuilderResolver.IncreaseConfig(86835));
            }
            remove {
                this.UnsubscribeEvent(value, IxdaRex.BuilderResolver.IncreaseConfig(86835));
            }
        }
        
        public event IxdaRex.ConditionInvoker HostNameResolved {
            add {
                this.SubscribeEvent(value, IxdaRex.BuilderResolver.IncreaseConfig(99067));
            }
            remove {
                this.UnsubscribeEvent(value, IxdaRex.BuilderResolver.IncreaseConfig(99067));
            }
        }
        
        public event IxdaRex.DriveResolver SummaryChanged {
            add {
                this.SubscribeEvent(value, IxdaRex.BuilderResolver.IncreaseConfig(99100));
            }
            remove {
                this.UnsubscribeEvent(value, IxdaRex.BuilderResolver.IncreaseConfig(99100));
            }
        }
        
        public event IxdaRex.DiskList SummaryRenamed {
            add {
                this.SubscribeEvent(value, IxdaRex.BuilderResolver.IncreaseConfig(99129));
            }
            remove {
                this.UnsubscribeEvent(value, IxdaRex.BuilderResolver.IncreaseConfig(99129));
            }
        }
        
        /// <summary>
        /// Sends the collector id and host id as two positional arguments. The local Hosts list is
        /// not touched, so it reflects the change only if it is reassigned.
        /// </summary>
        public void AddHost(string collectorID, int hostID) {
            string memberName = this.GetMemberName(IxdaRex.BuilderResolver.IncreaseConfig(99158));
            object[] args = IxdaRex.ComponentList.IncreaseConfig(2);
            args[0] = collectorID;
            args[1] = hostID;
            this.DoRemoteFunction(memberName, args);
        }
        
        /// <summary>
        /// Same pattern as AddHost under a different remote member; Hosts is again left as it is.
        /// </summary>
        public void RemoveHost(string collectorID, int hostID) {
            string memberName = this.GetMemberName(IxdaRex.BuilderResolver.IncreaseConfig(99173));
            object[] args = IxdaRex.ComponentList.IncreaseConfig(2);
            args[0] = collectorID;
            args[1] = hostID;
            this.DoRemoteFunction(memberName, args);
        }
        
        public void CopyResource() {
        }
        
        /// <summary>
        /// Does nothing unless ToolbarDictionary.IncreaseConfig(newName, name) returns true. When
        /// it does, the local name is always updated, but the remote call is made only when
        /// Transport is set. A proxy without a transport therefore keeps the new name locally and
        /// sends nothing.
        /// </summary>
        public void SetName(string newName) {
            if (IxdaRex.ToolbarDictionary.IncreaseConfig(newName, this.name)) {
                this.name = newName;
                if ((null != this.Transport)) {
                    string memberName = this.GetMemberName(IxdaRex.BuilderResolver.IncreaseConfig(99194));
                    object[] args = IxdaRex.ComponentList.IncreaseConfig(1);
                    args[0] = newName;
                    this.DoRemoteFunction(memberName, args);
                }
            }
        }
        
        /// <summary>
        /// Forwards the session id in a one-slot argument array; nothing local changes.
        /// </summary>
        public void RemoveAllHostsFromSession(string sessionId) {
            string memberName = this.GetMemberName(IxdaRex.BuilderResolver.IncreaseConfig(99209));
            object[] args = IxdaRex.ComponentList.IncreaseConfig(1);
            args[0] = sessionId;
            this.DoRemoteFunction(memberName, args);
        }
        
        /// <summary>
        /// The only call here that returns a value: DoRemoteFunction&lt;bool&gt; with no arguments,
        /// yielding the remote side's answer.
        /// </summary>
        public bool AnyRequireEntireDataAggregation() {
            return this.DoRemoteFunction<bool>(this.GetMemberName(IxdaRex.BuilderResolver.IncreaseConfig(99260)));
        }
        
        /// <summary>
        /// Copies ConfigFactory's fields into a new proxy. Hosts goes into a fresh list, so later
        /// edits to either list do not affect the other. The name field is set directly, which
        /// bypasses SetName and its remote call.
        /// </summary>
        public static implicit operator SummaryProxy(IxdaRex.ConfigFactory summary) {
            return new SummaryProxy {
                        ContractID = summary.ContractID,
                        IsAllTargets = summary.IsAllTargets,
                        Hosts = new System.Collections.Generic.List<ISummaryItem>(summary.Hosts),
                        name = summary.Name,
                        UniqueID = summary.UniqueID,
                        DbId = summary.DbId,
                        ConfigurationID = summary.ConfigurationID,
                    };
        }
        
        public static implicit operator IxdaRex.ConfigFactory(SummaryProxy license) {
            return null;
        }
        
        /// <summary>
        /// Explicit ISummary.ContractID implementation that reads and writes the ContractID member
        /// inherited from Remotable.
        /// </summary>
        string Seldevel.Model.ISummary.ContractID {
            get {
                return this.ContractID;
            }
            set {
                this.ContractID = value;
            }
        }
    }
}
