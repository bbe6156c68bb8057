/*
 * Carries the details of one started trace through INextTraceStartedEventArgs: its number, start
 * time, interval and collector id. Every property is a plain get/set with no checks. CollectorID
 * stays null and the other values stay at their defaults until they are set.
 */
using Seldevel.Model;
using System;
namespace IxdaRex
{
    [Remoting.ConstructClass(Remoting.ConstructType.All)]
    public sealed class StubSerializer : INextTraceStartedEventArgs
    {
        public long TraceNum
        {
            get
            {
                return traceNum;
            }
            set
            {
                traceNum = value;
            }
        }

        public DateTime TraceDatime
        {
            get
            {
                return traceDatime;
            }
            set
            {
                traceDatime = value;
            }
        }

        /// <summary>
        /// Length of the trace as a TimeSpan. Any value, including zero or a negative one, is
        /// stored as given.
        /// </summary>
        public TimeSpan TraceInterval
        {
            get
            {
                return traceInterval;
            }
            set
            {
                traceInterval = value;
            }
        }

        /// <summary>
        /// Stored exactly as given, so an empty string and null remain distinct.
        /// </summary>
        public string CollectorID
        {
            get
            {
                return collectorId;
            }
            set
            {
                collectorId = value;
            }
        }

        public StubSerializer()
            : base()
        {
        }

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private long traceNum;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private DateTime traceDatime;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private TimeSpan traceInterval;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private string collectorId;
    }
}
