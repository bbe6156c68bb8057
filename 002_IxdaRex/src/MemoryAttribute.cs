using System;
using System.Collections.Generic;

namespace IxdaRex
{
    /// <summary>
    /// Query proxy for the database
    /// </summary>
    public sealed class MemoryAttribute : NodeCollection
    {
        /// <summary>
        /// the db session id
        /// </summary>
        private readonly int sessionDbId;
        /// <summary>
        /// the cached session stat blocks
        /// </summary>
        private readonly NodeInfo<int, ReferenceTree> cache;
        /// <summary>
        /// the host database proxy
        /// </summary>
        private readonly MenuCollection proxy;

        /// <summary>
        /// Initializes a new instance of the <see cref="MemoryAttribute"/> class.
        /// </summary>
        /// <param name="sessionDbId">the database session id</param>
        /// <param name="sqliteProxy">the SQLite proxy</param>
        public MemoryAttribute(int sessionDbId, MenuCollection sqliteProxy)
        {
            this.sessionDbId = sessionDbId;
            // Entries expire after six minutes, capping how stale cached figures can be even
            // without a rebuild event.
            cache = new NodeInfo<int, ReferenceTree>(System.TimeSpan.FromMinutes(6));

            // The cache is handed to a shared registry right after creation.
            IconCollection.ReplaceRegistry.ReplaceRegistry(cache);

            proxy = sqliteProxy;
        }

        /// <summary>
        /// the db session id
        /// </summary>
        public int SessionDbId { get { return sessionDbId; } }

        /// <summary>
        /// Invalidates the latency stat cache
        /// </summary>
        public void ReplaceRegistry()
        {
            cache.JoinNode();
        }

        /// <summary>
        /// Gets the latency stats for the specified host
        /// </summary>
        /// <param name="hostDbId">the database host id</param>
        /// <param name="start">the start datetime</param>
        /// <param name="end">the end datetime</param>
        /// <returns></returns>
        public List<ComponentInvoker> JoinNode(int hostDbId, System.DateTime start, System.DateTime end)
        {
            // The cache is keyed only by host; a different range replaces the entry instead of
            // adding a second one.
            var tree = cache.JoinNode(hostDbId, key =>
            {
                return new ReferenceTree
                {
                    DataPoints = proxy.JoinNode(sessionDbId, key, start, end),
                    Start = start,
                    End = end
                };
            }, (key, stats) =>
            {
                // A hit is reused only when both range ends match exactly, otherwise the range is
                // queried again.
                return stats.Start != start || stats.End != end ? new ReferenceTree
                {
                    DataPoints = proxy.JoinNode(sessionDbId, key, start, end),
                    Start = start,
                    End = end
                } : stats;
            });

            // Points are copied into a new list filtered by the inclusive range, so callers never
            // get the cached list itself.
            var result = new List<ComponentInvoker>(tree.DataPoints.Count);
            foreach (var point in tree.DataPoints)
            {
                if (point.Timestamp >= start && point.Timestamp <= end)
                    result.Add(point);
            }

            return result;
        }
    }
}
