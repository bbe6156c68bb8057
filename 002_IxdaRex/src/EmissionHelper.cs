/*
 * Defines two data-only types that implement the summary-changed and trace event argument
 * interfaces. DeviceType carries the kind of summary change plus a host id, a collector id and a
 * summary GUID. EditorAttribute carries one trace step: collector, host, time, interval, trace
 * number, hop number, completion flag, route and latency. Neither type has behaviour: every setter
 * stores its value as given, with no validation and no change notification.
 */
namespace IxdaRex {
    
    
    [Remoting.ConstructClass(Remoting.ConstructType.All)]
    public sealed class DeviceType : Seldevel.Model.ISummaryChangedEventArgs {
        
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Seldevel.Model.SummaryChangeType changeType;
        
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private int hostID;
        
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string collectorID;
        
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string summaryGuid;
        
        /// <summary>
        /// Leaves every field at its default: ChangeType at the enum's zero value, HostID at 0 and
        /// both strings null.
        /// </summary>
        public DeviceType() {
        }
        
        public Seldevel.Model.SummaryChangeType ChangeType {
            get {
                return this.changeType;
            }
            set {
                this.changeType = value;
            }
        }
        
        public int HostID {
            get {
                return this.hostID;
            }
            set {
                this.hostID = value;
            }
        }
        
        public string CollectorID {
            get {
                return this.collectorID;
            }
            set {
                this.collectorID = value;
            }
        }
        
        /// <summary>
        /// Stored as a string rather than System.Guid, so no format check happens when it is
        /// assigned.
        /// </summary>
        public string SummaryGuid {
            get {
                return this.summaryGuid;
            }
            set {
                this.summaryGuid = value;
            }
        }
    }
    
    [Remoting.ConstructClass(Remoting.ConstructType.All)]
    public sealed class EditorAttribute : Seldevel.Model.ITraceEventArgs {
        
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string collectorID;
        
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private int hostID;
        
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private System.DateTime traceDate;
        
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private System.TimeSpan traceInterval;
        
        /// <summary>
        /// A long, whereas BuilderInfo.TraceNumber is an int. Copying a value from here into
        /// BuilderInfo needs a cast, and the cast can overflow for numbers beyond the int range.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private long traceNumber;
        
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private int hopNumber;
        
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool traceComplete;
        
        /// <summary>
        /// Null until assigned, because neither constructor creates an array, so any reader of
        /// RouteHosts must allow for null.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private int[] routeHosts;
        
        /// <summary>
        /// Defaults to 0, not NaN as in BuilderInfo, so a zero here cannot be told apart from an
        /// unset latency by value alone.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float latency;
        
        /// <summary>
        /// Sets only the collector, host and trace time. TraceInterval stays TimeSpan.Zero,
        /// TraceNumber and HopNumber stay 0, TraceComplete stays false, RouteHosts stays null and
        /// Latency stays 0.
        /// </summary>
        public EditorAttribute(string collectorID, int hostID, System.DateTime traceDate) {
            this.CollectorID = collectorID;
            this.HostID = hostID;
            this.TraceDate = traceDate;
        }
        
        /// <summary>
        /// Leaves all nine fields at their defaults, including a null CollectorID and
        /// DateTime.MinValue for TraceDate.
        /// </summary>
        public EditorAttribute() {
        }
        
        public string CollectorID {
            get {
                return this.collectorID;
            }
            set {
                this.collectorID = value;
            }
        }
        
        public int HostID {
            get {
                return this.hostID;
            }
            set {
                this.hostID = value;
            }
        }
        
        public System.DateTime TraceDate {
            get {
                return this.traceDate;
            }
            set {
                this.traceDate = value;
            }
        }
        
        public System.TimeSpan TraceInterval {
            get {
                return this.traceInterval;
            }
            set {
                this.traceInterval = value;
            }
        }
        
        public long TraceNumber {
            get {
                return this.traceNumber;
            }
            set {
                this.traceNumber = value;
            }
        }
        
        public int HopNumber {
            get {
                return this.hopNumber;
            }
            set {
                this.hopNumber = value;
            }
        }
        
        public bool TraceComplete {
            get {
                return this.traceComplete;
            }
            set {
                this.traceComplete = value;
            }
        }
        
        public int[] RouteHosts {
            get {
                return this.routeHosts;
            }
            set {
                this.routeHosts = value;
            }
        }
        
        public float Latency {
            get {
                return this.latency;
            }
            set {
                this.latency = value;
            }
        }
    }
}
