/*
 * Serves the ToolbarContext points for one target within a time window, backed by a cache of
 * CommandStream entries keyed by target id and loaded from the DeploymentList for a fixed session
 * id. Each query wraps its arguments in a RangeRequest whose Load and Refresh methods are handed
 * to the cache to build or reuse an entry. The points that come back are then filtered against the
 * requested start and end.
 */
namespace IxdaRex
{
    using System;
    using System.Collections.Generic;

    public sealed class ActivatorManager : LineResolver
    {
        private readonly int sessionDbId;
        private readonly AspectDesigner<int, CommandStream> cache;
        private readonly DeploymentList dataSource;

        public ActivatorManager(int sessionDbId, DeploymentList dataSource)
        {
            this.sessionDbId = sessionDbId;
            // Entries are cached with a six-minute TimeSpan, and the same cache is passed to
            // DiskLayout.OrderAssistant.OrderAssistant.
            cache = new AspectDesigner<int, CommandStream>(TimeSpan.FromMinutes(6.0));
            DiskLayout.OrderAssistant.OrderAssistant(cache);
            this.dataSource = dataSource;
        }

        public int SessionDbId
        {
            get
            {
                return sessionDbId;
            }
        }

        public void OrderAssistant()
        {
            cache.ProcessNetwork();
        }

        public List<ToolbarContext> ProcessNetwork(int targetId, DateTime start, DateTime end)
        {
            RangeRequest request = new RangeRequest();
            request.targetId = targetId;
            request.start = start;
            request.end = end;
            request.owner = this;
            // The key is only the target id, so requests for different windows on the same target
            // share one entry, and Refresh decides whether the stored window can be reused.
            CommandStream range = this.cache.ProcessNetwork(request.targetId, new Func<int, CommandStream>(request.Load), new Func<int, CommandStream, CommandStream>(request.Refresh));
            List<ToolbarContext> result = new List<ToolbarContext>(range.DataPoints.Count);
            // A reused stream can cover a different window than the one asked for, so a point is
            // kept only when both timestamp checks against request.start and request.end return
            // true.
            using (List<ToolbarContext>.Enumerator enumerator = range.DataPoints.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    ToolbarContext current = enumerator.Current;
                    if (MemoryService.OrderAssistant(current.Timestamp, request.start))
                    {
                        if (TreeNodeConverter.OrderAssistant(current.Timestamp, request.end))
                        {
                            result.Add(current);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Captures one query's arguments so Load and Refresh can serve as cache delegates; both
        /// ignore their key and use targetId instead.
        /// </summary>
        private sealed class RangeRequest
        {
            internal int targetId;
            internal DateTime start;
            internal DateTime end;
            internal ActivatorManager owner;

            public RangeRequest()
            {
            }

            internal CommandStream Load(int key)
            {
                return new CommandStream()
                {
                    DataPoints = owner.dataSource.ProcessNetwork(owner.sessionDbId, targetId, start, end),
                    Start = start,
                    End = end
                };
            }

            internal CommandStream Refresh(int key, CommandStream existing)
            {
                // The stored stream is returned unchanged only when both checks on its Start and
                // End return true; otherwise the points are reloaded and the new window replaces
                // the stored one.
                if (!DriveStack.OrderAssistant(existing.Start, start))
                {
                    if (!EditorEditor.OrderAssistant(existing.End, end))
                    {
                        return existing;
                    }
                }
                return new CommandStream()
                {
                    DataPoints = owner.dataSource.ProcessNetwork(owner.sessionDbId, targetId, start, end),
                    Start = start,
                    End = end
                };
            }
        }
    }
}
