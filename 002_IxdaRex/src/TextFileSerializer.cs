/*
 * Represents a route as an ordered set of hop hosts, together with database and route IDs, a
 * reference count, and completion and popularity flags. Any change to the reference count through
 * set_ReplaceRegistry raises PopularityUpdated, and SolutionSite moves this count when it takes or
 * drops a route. Host-to-hop lookups go straight to Hosts while the route is incomplete, and use a
 * cached host-ID map once IsComplete is true.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;
using Seldevel.Model;

namespace IxdaRex
{
    public sealed class TextFileSerializer
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int dbId;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool popularityUpdated;

        private int referenceCount;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private RouteHosts hosts;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isComplete;

        private Dictionary<int, ushort> hopNumbersByHostId;

        /// <summary>
        /// Stays -1 until a route ID is assigned.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int routeId = -1;

        public TextFileSerializer() {
            Hosts = new RouteHosts();
        }

        public TextFileSerializer(int capacity) {
            Hosts = new RouteHosts(capacity);
        }

        private TextFileSerializer(RouteHosts hosts) {
            Hosts = hosts;
        }

        public TextFileSerializer(ViewToken[] hosts) {
            Hosts = new RouteHosts(hosts);
        }

        public int DbId {
            get {
                return dbId;
            }
            set {
                dbId = value;
            }
        }

        public int RouteId {
            get {
                return routeId;
            }
            set {
                routeId = value;
            }
        }

        public bool PopularityUpdated {
            get {
                return popularityUpdated;
            }
            set {
                popularityUpdated = value;
            }
        }

        [SpecialName]
        public int get_ReplaceRegistry() {
            return referenceCount;
        }

        [SpecialName]
        public void set_ReplaceRegistry(int count) {
            // Only a real change sets PopularityUpdated, so writing the current count again leaves
            // the flag alone; nothing here ever clears the flag.
            if (referenceCount != count) {
                referenceCount = count;
                PopularityUpdated = true;
            }
        }

        public RouteHosts Hosts {
            get {
                return hosts;
            }
            private set {
                hosts = value;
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

        /// <summary>
        /// The copy gets its own copied Hosts but starts fresh, with reference count 0, RouteId -1,
        /// DbId 0 and both flags false.
        /// </summary>
        public static TextFileSerializer ReplaceRegistry(TextFileSerializer route) {
            return new TextFileSerializer(route.Hosts.Copy());
        }

        /// <summary>
        /// Once IsComplete is true, the host-ID map is built a single time and reused, so later
        /// changes to Hosts are not reflected in it. If a host ID sits at several hops, the entry
        /// enumerated last wins.
        /// </summary>
        public bool ReplaceRegistry(int hostId, out ushort hopNumber) {
            if (!IsComplete) {
                return Hosts.TryGetHopNumber(hostId, out hopNumber);
            }

            if (hopNumbersByHostId == null) {
                hopNumbersByHostId = new Dictionary<int, ushort>();
                foreach (KeyValuePair<ushort, ViewToken> keyValuePair in Hosts) {
                    hopNumbersByHostId[keyValuePair.Value.HostID] = keyValuePair.Key;
                }
            }

            return hopNumbersByHostId.TryGetValue(hostId, out hopNumber);
        }

        /// <summary>
        /// The hash comes from Hosts alone, so IDs, counts and flags do not affect it.
        /// </summary>
        public override int GetHashCode() {
            return Hosts.GetHashCode();
        }

        public override string ToString() {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendFormat(ContextTree.ReplaceRegistry(68167), RouteId);
            return stringBuilder.ToString();
        }
    }
}
