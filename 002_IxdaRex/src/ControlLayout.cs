/*
 * Holds one trace event's data for the ITraceEventArgs contract: which collector and host it
 * concerns, when the trace ran and at what interval, its trace and hop numbers, whether it
 * finished, the route as an array of host IDs, and a latency. Every property is a plain get/set
 * over a private field with no checks, so callers are responsible for the values being consistent.
 */
using Remoting;
using System;
using System.Diagnostics;
using Seldevel.Model;

namespace IxdaRex
{
    [ConstructClass(ConstructType.Unknown)]
	public sealed class ControlLayout : ITraceEventArgs
	{
        /// <summary>
        /// Each backing field is hidden from the debugger, so watch windows show the matching
        /// property once rather than both field and property.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string collectorId;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int hostId;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime traceDate;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private TimeSpan traceInterval;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private long traceNumber;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int hopNumber;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool traceComplete;

        /// <summary>
        /// Stores the caller's array reference without copying it, so later edits to that array
        /// show through RouteHosts; a new instance holds null here.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int[] routeHosts;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float latency;

		/// <summary>
		/// Leaves every field at its default: null strings and arrays, zero numbers and latency,
		/// false TraceComplete, and DateTime.MinValue for TraceDate.
		/// </summary>
		public ControlLayout() {
        }

        /// <summary>
        /// Sets only the collector, host and date; interval, trace and hop numbers, route and
        /// latency keep their defaults until they are assigned.
        /// </summary>
        public ControlLayout(string collectorId, int hostId, DateTime traceDate) {
            CollectorID = collectorId;
            HostID = hostId;
            TraceDate = traceDate;
        }

        public string CollectorID {
            get {
                return collectorId;
            }
            set {
                collectorId = value;
            }
        }

        public int HostID {
            get {
                return hostId;
            }
            set {
                hostId = value;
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

        public TimeSpan TraceInterval {
            get {
                return traceInterval;
            }
            set {
                traceInterval = value;
            }
        }

        public long TraceNumber {
            get {
                return traceNumber;
            }
            set {
                traceNumber = value;
            }
        }

        public int HopNumber {
            get {
                return hopNumber;
            }
            set {
                hopNumber = value;
            }
        }

        public bool TraceComplete {
            get {
                return traceComplete;
            }
            set {
                traceComplete = value;
            }
        }

        public int[] RouteHosts {
            get {
                return routeHosts;
            }
            set {
                routeHosts = value;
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
    }
}
