/*
 * Tracks one trace run over a route: its number, start flag, UTC start time, interval, completion
 * flags and a per-hop latency table built from the route's hosts. The route is a shared
 * TextFileSerializer whose reference count this class moves when the route is assigned through
 * set_ReplaceRegistry. Latency lookups map a host to its hop number through the route, then read
 * that hop's entry in HostLatencies under a lock on that table.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Seldevel.Model;

namespace IxdaRex
{
    public sealed class SolutionSite
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private long traceNumber;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int dbId;

        private TextFileSerializer route;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool routeChanged;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isComplete;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isStartTrace;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool targetPositionerResponded;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime traceDateTime;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private TimeSpan traceInterval;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DomainLayout hostLatencies;

        public SolutionSite(long traceNumber, bool isStartTrace, DateTime traceDateTime, TimeSpan traceInterval, TextFileSerializer route) {
            if (route == null)
            {
                throw new Exception(ContextTree.ReplaceRegistry(69374));
            }
            // A time with no kind is relabeled UTC with its ticks unchanged, not converted; a
            // Local time then fails the next check and throws, so only UTC times are stored.
            if (traceDateTime.Kind == DateTimeKind.Unspecified) {
                traceDateTime = DateTime.SpecifyKind(traceDateTime, DateTimeKind.Utc);
            }
            if (traceDateTime.Kind != DateTimeKind.Utc) {
                throw new Exception(string.Format(ContextTree.ReplaceRegistry(69455), traceDateTime.Kind));
            }
            TraceNumber = traceNumber;
            IsStartTrace = isStartTrace;
            TraceDatime = traceDateTime;
            TraceInterval = traceInterval;
            // Goes through the setter so the route's reference count rises by one; the latency
            // table is then built from the same route's hosts.
            set_ReplaceRegistry(route);
            HostLatencies = DomainLayout.ReplaceRegistry(route.Hosts);
        }

        /// <summary>
        /// Wraps a route without trace timing: start time DateTime.MinValue, interval zero and
        /// trace number zero.
        /// </summary>
        public SolutionSite(TextFileSerializer route) {
            if (route == null)
            {
                throw new Exception(ContextTree.ReplaceRegistry(69597));
            }
            IsStartTrace = false;
            TraceDatime = DateTime.MinValue;
            TraceInterval = TimeSpan.Zero;
            this.route = route;
            HostLatencies = DomainLayout.ReplaceRegistry(route.Hosts);
        }

        public long TraceNumber {
            get {
                return traceNumber;
            }
            private set {
                traceNumber = value;
            }
        }

        public int DbId {
            get {
                return dbId;
            }
            set {
                dbId = value;
            }
        }

        [SpecialName]
        public TextFileSerializer get_ReplaceRegistry() {
            return route;
        }

        /// <summary>
        /// Moves one reference from the old route to the new one. For example, with route A at
        /// count 2 and route B at 0, switching from A to B leaves A at 1 and B at 1. Reassigning
        /// the same route returns early, because a decrement followed by an increment would leave
        /// the count unchanged but still flag PopularityUpdated. newRoute must not be null; the old
        /// route has already been released when the null is dereferenced.
        /// </summary>
        [SpecialName]
        public void set_ReplaceRegistry(TextFileSerializer newRoute) {
            if (route == newRoute) {
                return;
            }

            if (route != null) {
                route.set_ReplaceRegistry(route.get_ReplaceRegistry() - 1);
            }
            route = newRoute;
            route.set_ReplaceRegistry(route.get_ReplaceRegistry() + 1);
        }

        public bool RouteChanged {
            get {
                return routeChanged;
            }
            set {
                routeChanged = value;
            }
        }

        public bool IsComplete {
            get {
                return isComplete;
            }
            set {
                isComplete = value;
            }
        }

        public bool IsStartTrace {
            get {
                return isStartTrace;
            }
            set {
                isStartTrace = value;
            }
        }

        public bool TargetPositionerResponded {
            get {
                return targetPositionerResponded;
            }
            set {
                targetPositionerResponded = value;
            }
        }

        public DateTime TraceDatime {
            get {
                return traceDateTime;
            }
            set {
                traceDateTime = value;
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

        public DomainLayout HostLatencies {
            get {
                return hostLatencies;
            }
            set {
                hostLatencies = value;
            }
        }

        /// <summary>
        /// The hop number is found before taking the lock, and only the table read is locked; on
        /// any miss, latency is set to 0 and false is returned.
        /// </summary>
        public bool ReplaceRegistry(ViewToken host, out float latency) {
            ushort num;
            if (get_ReplaceRegistry().Hosts.TryGetHopNumber(host, out num)) {
                lock (HostLatencies) {
                    if (HostLatencies.TryGetValue(num, out latency)) {
                        return true;
                    }
                }
            }

            latency = 0f;
            return false;
        }

        /// <summary>
        /// Holds the lock across both lookups and returns ToolboxQueue.optionsInitialized when the
        /// host has no hop number or that hop has no latency.
        /// </summary>
        public float ReplaceRegistry(ViewToken host) {
            lock (HostLatencies) {
                ushort num;
                if (get_ReplaceRegistry().Hosts.TryGetHopNumber(host, out num)) {
                    float result;
                    if (HostLatencies.TryGetValue(num, out result)) {
                        return result;
                    }
                    return ToolboxQueue.optionsInitialized;
                }
                return ToolboxQueue.optionsInitialized;
            }
        }

        /// <summary>
        /// Reads the hop's latency straight from HostLatencies by indexer and formats it through
        /// ToolboxQueue with the same arguments that ReferenceContext.ToString uses.
        /// </summary>
        public string ReplaceRegistry(ushort hopNumber) {
            return ToolboxQueue.ReplaceRegistry(HostLatencies[hopNumber], 2, ContextTree.ReplaceRegistry(2228), ToolboxSet.addressHandle);
        }

        /// <summary>
        /// Refuses to record a latency once IsComplete is set, throwing an exception whose message
        /// includes the hop number.
        /// </summary>
        private void SetLatency(ushort hopNumber, float latency) {
            if (IsComplete) {
                throw new Exception(string.Format(ContextTree.ReplaceRegistry(69130), hopNumber));
            }
            HostLatencies.ReplaceRegistry(hopNumber, latency);
        }
    }
}
