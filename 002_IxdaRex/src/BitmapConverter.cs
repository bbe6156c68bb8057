using System;
using System.Collections.Generic;
using System.Linq;

namespace IxdaRex
{
    /// <summary>
    /// Holds trace rows keyed by timestamp for one view session and host, trimmed to the last
    /// requested time range.
    /// </summary>
    internal sealed class BitmapConverter
    {
        /// <summary>
        /// Keyed by timestamp, so a second row with the same timestamp replaces the first and the
        /// list stays sorted for trimming from both ends.
        /// </summary>
        private SortedList<DateTime, SymbolInvoker> Rows = new SortedList<DateTime, SymbolInvoker>();
        public BitmapConverter(string viewSessionID, ViewToken host, TimeSpan bucketSize)
        {
            ViewSessionID = viewSessionID;
            Host = host;
            BucketSize = bucketSize;
        }

        /// <summary>
        /// Gets the start time - which is the last Requested Start Time from the user.
        /// </summary>
        public DateTime LastRequestedStartTime { get; private set; }

        /// <summary>
        /// Gets the end time - which is the last Requested End Time - not the time in the registry.
        /// </summary>
        public DateTime LastRequestedEndTime { get; private set; }

        /// <summary>
        /// Gets the (UI) Session ID (if there is one) associated with this cache.
        /// </summary>
        public string ViewSessionID { get; private set; }

        /// <summary>
        /// Gets the width of the time buckets.
        /// </summary>
        public TimeSpan BucketSize { get; private set; }

        /// <summary>
        /// Gets the token that contains the host and window information.
        /// </summary>
        public ViewToken Host { get; private set; }

        /// <summary>
        /// Last used time in UTC.
        /// </summary>
        public DateTime LastUsedTime { get; private set; } = DateTime.UtcNow;

        /// <summary>
        /// Adds the given rows and sets the requested time range.
        /// </summary>
        /// <param name="startTime">Start time.</param>
        /// <param name="endTime">End time.</param>
        /// <param name="registry">Registry.</param>
        public void ReplaceRegistry(DateTime startTime, DateTime endTime,
            IEnumerable<SymbolInvoker> registry = null)
        {
            // Adding rows, storing the range and trimming run under one lock so a reader never
            // sees rows outside the new range.
            lock (this)
            {
                LastUsedTime = DateTime.UtcNow;
                // A null registry only updates the range and trims.
                if (registry != null)
                    foreach (SymbolInvoker row in registry)
                        Rows[row.Timestamp] = row;
                this.LastRequestedStartTime = startTime;
                this.LastRequestedEndTime = endTime;
                // Runs after the range is stored, because the trim reads LastRequestedStartTime
                // and LastRequestedEndTime.
                this.ReplaceRegistry();
            }
        }

        /// <summary>
        /// Gets the rows within the given time range.
        /// </summary>
        /// <returns>The rows.</returns>
        /// <param name="startTime">Start time.</param>
        /// <param name="endTime">End time.</param>
        public List<SymbolInvoker> ReplaceRegistry(DateTime startTime, DateTime endTime)
        {
            lock (this)
            {
                LastUsedTime = DateTime.UtcNow;
                // Returns a new list, so callers can use it after the lock is released.
                return Rows.Where((x) => EmulatorScope.ReplaceRegistry(x.Key, startTime) && ActionInvoker.ReplaceRegistry(x.Key, endTime)).Select((x) => x.Value).ToList();
            }
        }

        /// <summary>
        /// Trims the cached rows to the last requested time range.
        /// </summary>
        public void ReplaceRegistry()
        {
            lock (this)
            {
                // Rows are sorted by timestamp, so removing from the front stops at the first row
                // the comparison keeps.
                while (Rows.Count > 0 && BitmapTree.ReplaceRegistry(Rows.Keys[0], this.LastRequestedStartTime))
                    Rows.RemoveAt(0);
                // Same from the back: the newest rows are checked against the end time until one
                // is kept.
                while (Rows.Count > 0 && ProjectContext.ReplaceRegistry(Rows.Keys.Last(), this.LastRequestedEndTime))
                    Rows.RemoveAt(Rows.Count - 1);
            }
        }
    }
}
