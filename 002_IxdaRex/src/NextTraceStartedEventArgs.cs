/*
 * Holds the values that describe the start of a collector's next trace (trace number, start time,
 * interval and collector identifier) and exposes them through
 * Seldevel.Model.INextTraceStartedEventArgs.
 */
using System;
using System.Diagnostics;

namespace IxdaRex
{
    /// Describes the start of the next trace of a collector.
    [Remoting.ConstructClass(Remoting.ConstructType.Unknown)]
    public sealed class NextTraceStartedEventArgs : Seldevel.Model.INextTraceStartedEventArgs
    {
        /// <summary>
        /// The backing fields are hidden from debugger views, so each value shows up once, through
        /// its property.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        long traceNum;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DateTime traceDatime;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        TimeSpan traceInterval;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        string collectorID;
        /// <summary>
        /// Leaves every field at its default (0, DateTime.MinValue, TimeSpan.Zero, null) until the
        /// setters fill them.
        /// </summary>
        public NextTraceStartedEventArgs() {}

        public long TraceNum
        {
            get { return traceNum; }
            set { traceNum = value; }
        }
        public DateTime TraceDatime
        {
            get { return traceDatime; }
            set { traceDatime = value; }
        }
        public TimeSpan TraceInterval
        {
            get { return traceInterval; }
            set { traceInterval = value; }
        }
        public string CollectorID
        {
            get { return collectorID; }
            set { collectorID = value; }
        }
    }
}
