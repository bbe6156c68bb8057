/*
 * Represents one hop result of a trace for ITraceResult and converts it to and from JSON with
 * Newtonsoft. Both constructors fill every field, using NaN for a latency not yet measured and the
 * current UTC time for the date; the second also takes an error message and a collector ID. The
 * static ReplaceRegistry parses JSON and turns any parse failure into an error-bearing instance,
 * the instance ReplaceRegistry writes the public properties back out, and ToString renders the
 * sequence number, hop host, formatted latency and error message.
 */
using Newtonsoft.Json;
using Remoting;
using System;
using System.Diagnostics;
using Seldevel.Model;

namespace IxdaRex
{
    [ConstructClass(ConstructType.All)]
	public sealed class ReferenceContext : ITraceResult
	{
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string collectorId;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int traceNumber;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime traceDate;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ushort seqNumber;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float latency;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int hopHostId;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string errorMsg;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isEndpoint;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool timedOut;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool completed;

        public ReferenceContext() {
            CollectorId = string.Empty;
            TraceNumber = 0;
            SeqNumber = 0;
            TraceDate = DateTime.UtcNow;
            // NaN rather than zero marks a latency that was never measured, so a real reading of 0
            // stays distinguishable; tests must use float.IsNaN, since NaN never equals itself.
            Latency = float.NaN;
            HopHostID = 0;
            ErrorMsg = string.Empty;
            IsEndpoint = false;
            TimedOut = false;
            Completed = false;
        }

        /// <summary>
        /// Builds an error result with the same defaults as the parameterless constructor, except
        /// that ErrorMsg and CollectorId come from the arguments.
        /// </summary>
        public ReferenceContext(string errorMsg, string collectorId) {
            CollectorId = collectorId;
            TraceNumber = 0;
            SeqNumber = 0;
            TraceDate = DateTime.UtcNow;
            Latency = float.NaN;
            HopHostID = 0;
            ErrorMsg = errorMsg;
            IsEndpoint = false;
            TimedOut = false;
            Completed = false;
        }

        public string CollectorId {
            get {
                return collectorId;
            }
            set {
                collectorId = value;
            }
        }

        public int TraceNumber {
            get {
                return traceNumber;
            }
            set {
                traceNumber = value;
            }
        }

        public DateTime TraceDate {
            get {
                return traceDate;
            }
            set {
                traceDate = value;
            }
        }

        public ushort SeqNumber {
            get {
                return seqNumber;
            }
            set {
                seqNumber = value;
            }
        }

        public float Latency {
            get {
                return latency;
            }
            set {
                latency = value;
            }
        }

        public int HopHostID {
            get {
                return hopHostId;
            }
            set {
                hopHostId = value;
            }
        }

        public string ErrorMsg {
            get {
                return errorMsg;
            }
            set {
                errorMsg = value;
            }
        }

        public bool IsEndpoint {
            get {
                return isEndpoint;
            }
            set {
                isEndpoint = value;
            }
        }

        public bool TimedOut {
            get {
                return timedOut;
            }
            set {
                timedOut = value;
            }
        }

        public bool Completed {
            get {
                return completed;
            }
            set {
                completed = value;
            }
        }

        /// <summary>
        /// No parse exception escapes: any failure yields a new instance whose ErrorMsg is the
        /// exception message and whose CollectorId is empty. Input of the JSON literal null
        /// deserializes to null instead, so callers still need a null check.
        /// </summary>
        public static ReferenceContext ReplaceRegistry(string json) {
            ReferenceContext result;
            try {
                result = JsonConvert.DeserializeObject<ReferenceContext>(json);
            } catch (Exception ex) {
                result = new ReferenceContext(ex.Message, string.Empty);
            }
            return result;
        }

        /// <summary>
        /// Serializes this instance's public properties into the form that the static overload
        /// reads back.
        /// </summary>
        public string ReplaceRegistry() {
            return JsonConvert.SerializeObject(this);
        }

        public override string ToString() {
            string format = ContextTree.ReplaceRegistry(71101);
            // Indices 0 to 3 are written below, so the returned array needs at least four slots.
            object[] args = DiskToken.ReplaceRegistry(4);
            args[0] = SeqNumber;
            args[1] = HopHostID;
            // The latency goes through ToolboxQueue along with a looked-up format string and
            // ToolboxSet.addressHandle, so a NaN latency reaches that formatter unchanged.
            args[2] = ToolboxQueue.ReplaceRegistry(Latency, 2, ContextTree.ReplaceRegistry(2228), ToolboxSet.addressHandle);
            args[3] = ErrorMsg;
            return string.Format(format, args);
        }
    }
}
