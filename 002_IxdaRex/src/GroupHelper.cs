/*
 * Maps hop numbers to float times (round-trip delay, per the class comment) in ascending hop
 * order, as SortedList keeps them. A map is built from a RouteHosts with hops 1 through
 * LastHopNumber all set to GroupLoader.timerPosition. dyq later fits it to a route: it drops hops
 * past the end and fills gaps with the same value. ToString and IncreaseConfig(ushort) format
 * times to two decimals through GroupLoader.
 */
using System.Collections.Generic;
using System.Text;
using Seldevel.Model;

namespace IxdaRex
{
    public sealed class GroupHelper : SortedList<ushort, float>
    {
        /// <summary>
        /// hop##round-trip delay time
        /// </summary>
        public GroupHelper() { }

        /// <summary>
        /// Private copy constructor, used only by the static factory.
        /// </summary>
        GroupHelper(IDictionary<ushort, float> a) : base(a) { }

        #region Static Members
        public static GroupHelper IncreaseConfig(RouteHosts a)
        {
            var lastHop = a.LastHopNumber;
            var hops = ConnectionToken.IncreaseConfig(lastHop);
            var times = FileEventArgs.IncreaseConfig(lastHop);

            for (int i = 0; i < lastHop; i++)
            {
                // Hops are 1-based: with lastHop 3, indexes 0 to 2 hold hops 1 to 3, each with
                // GroupLoader.timerPosition.
                hops[i] = (ushort)(i + 1);
                times[i] = GroupLoader.timerPosition;
            }

            // The base copy constructor throws on duplicate keys, which cannot occur because each
            // hop number is distinct.
            var dic = new AssistantTable.Pane<ushort, float>(hops, times);
            var result = new GroupHelper(dic);

            return result;
        }
        #endregion

        #region Instance Members
        /// <summary>
        /// hop number, round-trip delay time
        /// </summary>
        public void IncreaseConfig(ushort a, float b)
        {
            // The indexer adds a new hop or overwrites an existing one, so unlike Add it never
            // throws on a repeated hop.
            this[a] = b;
        }

        public override string ToString()
        {
            var s = new StringBuilder();
            // Values come out in ascending hop order.
            foreach (var time in this.Values)
            {
                s.AppendFormat(BuilderResolver.IncreaseConfig(96446), GroupLoader.IncreaseConfig(time, 2, BuilderResolver.IncreaseConfig(3798), DirectoryResolver.managerMap));
            }
            // The first two characters are cut once there are at least two, and an empty map gives
            // an empty string.
            return s.Length >= 2 ? s.ToString().Remove(0, 2) : s.ToString();
        }

        public string IncreaseConfig(ushort a)
        {
            // An unknown hop returns null instead of throwing KeyNotFoundException.
            if (!ContainsKey(a))
            {
                return null;
            }

            var v = this[a];
            return GroupLoader.IncreaseConfig(v, 2, BuilderResolver.IncreaseConfig(3798), DirectoryResolver.managerMap);
        }

        /// <summary>
        /// Fits the entries to the route: hops beyond its last hop are removed and missing hops are added.
        /// </summary>
        public void dyq(RouteHosts a)
        {
            var lastHop = a.LastHopNumber;

            // Walks backwards so each Remove shifts only entries already visited; with keys 1 to 5
            // and lastHop 3, hops 5 and then 4 are removed.
            for (var i = Count - 1; i >= 0; i--)
            {
                var hop = Keys[i];
                if (hop > lastHop)
                {
                    Remove(hop);
                }
            }

            // Fills gaps up to the last hop: keys {1, 3} with lastHop 4 gain hops 2 and 4.
            for (ushort i = 1; i <= lastHop; i++)
            {
                if (!ContainsKey(i))
                {
                    Add(i, GroupLoader.timerPosition);
                }
            }
        }
        #endregion 
    }

}
