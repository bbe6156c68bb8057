/*
 * Holds one trace result as a plain record of settable properties: a hop's sequence number, host,
 * latency, error text and three status flags. The record can be round-tripped through JSON with
 * Newtonsoft and rendered as text. Both constructors set the same defaults. The static
 * IncreaseConfig turns a JSON string into an instance, the instance IncreaseConfig turns an
 * instance back into JSON, and ToString formats four of the fields for display.
 */
namespace IxdaRex {
    
    
    [Remoting.ConstructClass(Remoting.ConstructType.All)]
    public sealed class BuilderInfo : Seldevel.Model.ITraceResult {
        
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string collectorId;
        
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private int traceNumber;
        
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private System.DateTime traceDate;
        
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private ushort seqNumber;
        
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float latency;
        
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private int hopHostID;
        
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string errorMsg;
        
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool isEndpoint;
        
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool timedOut;
        
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool completed;
        
        /// <summary>
        /// Default state: empty ids and message, zero counters, TraceDate stamped with the UTC time
        /// of construction, Latency NaN and all three flags false. Newtonsoft uses this
        /// parameterless constructor when deserializing, so any property missing from the JSON
        /// keeps these values.
        /// </summary>
        public BuilderInfo() {
            this.CollectorId = string.Empty;
            this.TraceNumber = 0;
            this.SeqNumber = 0;
            this.TraceDate = System.DateTime.UtcNow;
            this.Latency = float.NaN;
            this.HopHostID = 0;
            this.ErrorMsg = string.Empty;
            this.IsEndpoint = false;
            this.TimedOut = false;
            this.Completed = false;
        }
        
        /// <summary>
        /// Builds an error result with the same defaults as the parameterless constructor but with
        /// the given message and collector id. The static IncreaseConfig uses it, with an empty
        /// collector id, to report a parse failure.
        /// </summary>
        public BuilderInfo(string errorMsg, string collectorId) {
            this.CollectorId = collectorId;
            this.TraceNumber = 0;
            this.SeqNumber = 0;
            this.TraceDate = System.DateTime.UtcNow;
            this.Latency = float.NaN;
            this.HopHostID = 0;
            this.ErrorMsg = errorMsg;
            this.IsEndpoint = false;
            this.TimedOut = false;
            this.Completed = false;
        }
        
        public string CollectorId {
            get {
                return this.collectorId;
            }
            set {
                this.collectorId = value;
            }
        }
        
        public int TraceNumber {
            get {
                return this.traceNumber;
            }
            set {
                this.traceNumber = value;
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
        
        public ushort SeqNumber {
            get {
                return this.seqNumber;
            }
            set {
                this.seqNumber = value;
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
        
        public int HopHostID {
            get {
                return this.hopHostID;
            }
            set {
                this.hopHostID = value;
            }
        }
        
        public string ErrorMsg {
            get {
                return this.errorMsg;
            }
            set {
                this.errorMsg = value;
            }
        }
        
        public bool IsEndpoint {
            get {
                return this.isEndpoint;
            }
            set {
                this.isEndpoint = value;
            }
        }
        
        public bool TimedOut {
            get {
                return this.timedOut;
            }
            set {
                this.timedOut = value;
            }
        }
        
        public bool Completed {
            get {
                return this.completed;
            }
            set {
                this.completed = value;
            }
        }
        
        /// <summary>
        /// Any exception thrown while deserializing is caught and turned into an error instance
        /// whose ErrorMsg is the exception message. Malformed input such as "{" therefore yields an
        /// object rather than a throw, and the caller sees the failure only through ErrorMsg.
        /// </summary>
        public static BuilderInfo IncreaseConfig(string json) {
            try {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<BuilderInfo>(json);
            }
            catch (System.Exception ex) {
                return new BuilderInfo(ex.Message, string.Empty);
            }
        }
        
        /// <summary>
        /// Serializes this instance's public properties to JSON, which is the form the static
        /// overload reads back.
        /// </summary>
        public string IncreaseConfig() {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
        
        public override string ToString() {
            // The format string comes from BuilderResolver.IncreaseConfig. Its placeholders are
            // filled by position from the four-slot array built next.
            string format = IxdaRex.BuilderResolver.IncreaseConfig(99323);
            object[] args = IxdaRex.ComponentList.IncreaseConfig(4);
            args[0] = this.SeqNumber;
            args[1] = this.HopHostID;
            // Latency is not passed raw. GroupLoader.IncreaseConfig converts it into the third
            // argument, using 2, a second BuilderResolver value and DirectoryResolver.managerMap.
            args[2] = IxdaRex.GroupLoader.IncreaseConfig(this.Latency, 2, IxdaRex.BuilderResolver.IncreaseConfig(3798), IxdaRex.DirectoryResolver.managerMap);
            args[3] = this.ErrorMsg;
            return string.Format(format, args);
        }
    }
}
