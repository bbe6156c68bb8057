using System;
using System.Data.SQLite;
using System.Diagnostics;

namespace IxdaRex
{
    /// <summary>
    /// SQLite event args
    /// </summary>
    public sealed class FileToken : EventArgs
    {
        /// <summary>
        /// gets or sets the session db id
        /// </summary>
        /// <value>The session db id.</value>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int sessionDbId;
        /// <summary>
        /// Carries the id of the session whose stored data changed, so listeners can ignore events
        /// for other sessions.
        /// </summary>
        public int SessionDbId { get { return sessionDbId; } set { sessionDbId = value; } }
    }

    /// <summary>
    /// Wraps summarized latency data points for a specific session and host
    /// </summary>
    public sealed class ReferenceTree
    {
        /// <summary>
        /// gets or sets the latency stats collection
        /// </summary>
        /// <value>The list of collections.</value>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private System.Collections.Generic.List<ComponentInvoker> dataPoints;
        /// <summary>
        /// Holds the points fetched for the Start to End range; readers filter by timestamp again
        /// before returning them.
        /// </summary>
        public System.Collections.Generic.List<ComponentInvoker> DataPoints { get { return dataPoints; } set { dataPoints = value; } }

        /// <summary>
        /// gets or sets the start date time
        /// </summary>
        /// <value>The date time.</value>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private System.DateTime start;
        /// <summary>
        /// Start and End record the range the points were queried for, and decide whether a cached
        /// entry can be reused.
        /// </summary>
        public System.DateTime Start { get { return start; } set { start = value; } }

        /// <summary>
        /// gets or sets the end date time
        /// </summary>
        /// <value>The date time.</value>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private System.DateTime end;
        public System.DateTime End { get { return end; } set { end = value; } }
    }
}
