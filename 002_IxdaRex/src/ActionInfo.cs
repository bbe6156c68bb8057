/*
 * Holds the display state of one route hop: the host at that position, its address, its name and a
 * snapshot of its statistics. Update methods such as UpdateHost, UpdateStats, SetServices and the
 * Set... methods write new values and return true when anything visible changed, so the caller can
 * decide whether to refresh. Most statistic properties read through the Stats snapshot and fall
 * back to NaN or zero while no snapshot exists. UpdateHost clears the statistics whenever the
 * hop's host identity changes.
 */
using System;
using System.Net;
using System.Numerics;
using Seldevel.Model;
using Seldevel.Controller;

namespace IxdaRex
{
    public sealed class ActionInfo
    {
        private IHost       host;
        private int         hop;
        private IRouteHostStat stats;
        private string      configName = string.Empty; /* Persisted in an IRouteHostStat object */
        private CollectorStatus   status;
        private ICollector  collector;
        private IPAddress   ipAddress;
        private BigInteger  ipInt;
        private string      ipString;
        /// <summary>
        /// Null means the alert state is not known yet, so HasAlert may ask the collector for it.
        /// </summary>
        private bool?       hasAlert;
        private string      name;
        /// <summary>
        /// NaN means no route maximum has been set yet.
        /// </summary>
        private float       routeMaxLatency;
        private bool        zeroSamplesInSet;
        private bool        hasTimegraph;
        private bool        hasResponded;
        private bool        isEndPoint;
        private DateTime    startTime;
        private DateTime    endTime;
        public ActionService Service1;
        public ActionService Service2;

        /// <summary>
        /// Stats starts null, so every statistic property reads NaN or zero until UpdateStats
        /// stores a snapshot.
        /// </summary>
        public ActionInfo(int ord)
        {
            Hop = ord;
            // Goes through the IPAddress setter, so IPInt and IPString are filled for the
            // placeholder address as well.
            IPAddress = IPAddress.None;
            Name = string.Empty;
            RouteMaxLatency = float.NaN;
            HasResponded = false;
        }

        public IHost Host
        {
            get { return host; }
            set { host = value; }
        }
        public int Hop
        {
            get { return hop; }
            set { hop = value; }
        }
        public IRouteHostStat Stats
        {
            get { return stats; }
            private set { stats = value; }
        }
        public string ConfigName
        {
            // When a snapshot exists its stored name wins, and the local field is used only if the
            // snapshot returns null; without a snapshot only the local field is read.
            get { return Stats != null ? Stats.StatDefs.ConfigName[Stats, configName] ?? configName : configName; }
            set
            {
                // The local field is always written, so the value is kept even if the snapshot is
                // replaced or missing.
                configName = value;
                if (Stats != null)
                    Stats.StatDefs.ConfigName[Stats, null] = value;
            }
        }
        public CollectorStatus Status
        {
            // The snapshot's status is read whenever Stats exists; the local field is the fallback
            // only when Stats is null.
            get { return (Stats != null ? Stats.StatDefs.CollectorStatus[Stats, CollectorStatus.Uninitialized] : default(CollectorStatus?)) ?? status; }
            set
            {
                status = value;
                if (Stats != null)
                    Stats.StatDefs.CollectorStatus[Stats, CollectorStatus.Uninitialized] = value;
            }
        }
        public float LastLatency
        {
            // The nullable cast lets a missing snapshot turn into NaN, which is kept apart from a
            // real reading of zero.
            get { return (Stats != null ? (float?)Stats.StatDefs.LastLatency[Stats, 0f] : null) ?? float.NaN; }
        }
        public float Average
        {
            get { return (Stats != null ? (float?)Stats.StatDefs.Average[Stats, 0f] : null) ?? float.NaN; }
        }
        public float Minimum
        {
            get { return (Stats != null ? (float?)Stats.StatDefs.Minimum[Stats, 0f] : null) ?? float.NaN; }
        }
        public float Maximum
        {
            get { return (Stats != null ? (float?)Stats.StatDefs.Maximum[Stats, 0f] : null) ?? float.NaN; }
        }
        public int TotalPacketCount
        {
            get { return (Stats != null ? (int?)Stats.StatDefs.TotalPacketCount[Stats, 0] : null) ?? 0; }
        }
        public int LostPacketCount
        {
            get { return (Stats != null ? (int?)Stats.StatDefs.LostPacketCount[Stats, 0] : null) ?? 0; }
        }
        public int GoodPacketCount
        {
            // Derived on every read, so it is negative only if the snapshot reports more lost
            // packets than total.
            get { return TotalPacketCount - LostPacketCount; }
        }
        public ICollector Collector
        {
            get { return collector; }
            set { collector = value; }
        }
        public IPAddress IPAddress
        {
            get { return ipAddress; }
            private set
            {
                ipAddress = value;
                // IPInt and IPString are recomputed from the new address on every assignment, so
                // the three values stay in step.
                IPInt = PackageResolver.dyh(ipAddress);
                IPString = PackageResolver.dyi(ipAddress);
            }
        }
        public BigInteger IPInt
        {
            get { return ipInt; }
            private set { ipInt = value; }
        }
        public string IPString
        {
            get { return ipString; }
            private set { ipString = value; }
        }
        public bool HasAlert
        {
            get
            {
                // Asks the collector at most until an answer is cached; once SetHasAlert or a
                // lookup has stored a value, the collector is not asked again.
                if (hasAlert == null && Collector != null && Host != null)
                    hasAlert = Collector.HostHasAlert(Host.HostID);
                return hasAlert ?? false;
            }
        }
        public string Name
        {
            get { return name; }
            private set { name = value; }
        }
        public float RouteMaxLatency
        {
            get { return routeMaxLatency; }
            private set { routeMaxLatency = value; }
        }
        public bool ZeroSamplesInSet
        {
            get { return zeroSamplesInSet; }
            private set { zeroSamplesInSet = value; }
        }
        public bool HasTimegraph
        {
            get { return hasTimegraph; }
            set { hasTimegraph = value; }
        }
        /// <summary>
        /// Whether the hop's row is selected in its grid; kept by the grid's selection hook.
        /// </summary>
        public bool IsSelected { get; set; }
        public bool HasResponded
        {
            get { return hasResponded; }
            private set { hasResponded = value; }
        }
        public bool IsEndPoint
        {
            get { return isEndPoint; }
            private set { isEndPoint = value; }
        }
        public DateTime StartTime
        {
            get { return startTime; }
            private set { startTime = value; }
        }
        public DateTime EndTime
        {
            get { return endTime; }
            private set { endTime = value; }
        }

        public float PacketLossPercent
        {
            // Example: 3 lost out of 40 total gives 3 / 40 * 100 = 7.5; with no packets the result
            // is 0, so there is no division by zero.
            get { return (TotalPacketCount > 0) ? ((float)LostPacketCount / (float)TotalPacketCount) * 100.0F : 0F; }
        }
        
        public bool HasPacketLoss
        {
            get { return (PacketLossPercent > 0) && (!Host.IsEmpty()); }
        }

        public bool UpdateHost(int ord, bool isEndPoint, IHost host)
        {
            bool hostChanged = false;

            // Both hosts being null also counts as a change, so stats are cleared in that case
            // too.
            if ((Host == null) || (host == null) || (Host.HostID != host.HostID))
                hostChanged = true;

            string hostName = (host == null) ? "" : host.PreferredName;

            // The code treats a true result as the old and new names being different.
            bool differentNames = ToolbarDictionary.IncreaseConfig(Name, hostName);
            // Reference inequality of the host objects also counts, so a new object with the same
            // HostID reports a change but keeps its statistics.
            bool changed = (IsEndPoint != isEndPoint) || (Hop != ord) || ((host != null) && (!object.Equals(IPAddress, host.IPAddress))) || differentNames || (Host != host);

            this.IsEndPoint = isEndPoint;
            this.Hop = ord;
            if (host != null)
                this.IPAddress = host.IPAddress;
            else
                this.IPAddress = IPAddress.None;
            this.Name = hostName;

            // Assigned before ClearStats, so the clear happens against the new host.
            Host = host;

            if (hostChanged)
                ClearStats();

            // Returns the broader change flag, not hostChanged, so a rename alone is reported
            // without clearing stats.
            return changed;
        }

        /// <summary>
        /// The responded flag and time range are reset even without a snapshot; an existing
        /// snapshot is cleared in place, not dropped.
        /// </summary>
        public void ClearStats()
        {
            HasResponded = false;
            SetTimeRange(DateTime.MinValue, DateTime.MinValue);

            if (Stats == null)
                return;

            Stats.ClearStats();
        }

        private int CompareFloatValues(float val1, float val2)
        {
            // A true result from GroupLoader.IncreaseConfig within ActivatorProvider.MinimumScale
            // makes the two values compare as equal, so tiny float noise does not count as a
            // change.
            if (GroupLoader.IncreaseConfig(val1, val2, ActivatorProvider.MinimumScale))
                return 0;

            if (val1 > val2)
                return 1;
            else
                return -1;
        }

        public bool UpdateStats(IRouteHostStat hostStat)
        {
            bool notTheSame;

            // On the first update HasResponded is false, so the condition short-circuits before
            // Stats is read and the call always reports a change.
            if (!HasResponded || ((Stats.StatDefs.TotalPacketCount[Stats, 0] - hostStat.StatDefs.TotalPacketCount[hostStat, 0]) != 0) ||
                (CompareFloatValues(Stats.StatDefs.Jitter[Stats, 0f], hostStat.StatDefs.Jitter[hostStat, 0f]) != 0) ||
                (CompareFloatValues(Stats.StatDefs.LastLatency[Stats, 0f], hostStat.StatDefs.LastLatency[hostStat, 0f]) != 0) ||
                (CompareFloatValues(Stats.StatDefs.Average[Stats, 0f], hostStat.StatDefs.Average[hostStat, 0f]) != 0) ||
                (CompareFloatValues(Stats.StatDefs.Minimum[Stats, 0f], hostStat.StatDefs.Minimum[hostStat, 0f]) != 0) ||
                (CompareFloatValues(Stats.StatDefs.Maximum[Stats, 0f], hostStat.StatDefs.Maximum[hostStat, 0f]) != 0) ||
                (Stats.StatDefs.ConfigName[Stats, null].CompareTo(hostStat.StatDefs.ConfigName[hostStat, null]) != 0) ||
                (Stats.StatDefs.CollectorStatus[Stats, CollectorStatus.Uninitialized].CompareTo(hostStat.StatDefs.CollectorStatus[hostStat, CollectorStatus.Uninitialized]) != 0))
                notTheSame = true;
            else
                notTheSame = false;

            // Set only after the comparison, since the comparison depends on the old value.
            HasResponded = true;
            // The time range comes from the incoming stat, not from the stored snapshot.
            SetTimeRange(hostStat.RangeStart, hostStat.RangeEnd);

            /* Save Summary stat for closer examination later */
            Stats = NetworkInfo.IncreaseConfig(FileSite.IncreaseConfig(hostStat).Clone());

            return notTheSame;
        }

        public bool SetServices(ActionService newService1, ActionService newService2)
        {
            // Either service differing beyond the tolerance marks a change; both fields are
            // replaced whatever the result.
            bool changed = !ActionService.IncreaseConfig(Service1, newService1, ActivatorProvider.MinimumScale) || !ActionService.IncreaseConfig(Service2, newService2, ActivatorProvider.MinimumScale);
            Service1 = newService1;
            Service2 = newService2;
            return changed;
        }

        public bool SetRouteMaxLatency(float val)
        {
            // The new value is stored even when it matches within tolerance, so small drifts still
            // accumulate in the field.
            bool changed = !GroupLoader.IncreaseConfig(val, this.RouteMaxLatency, ActivatorProvider.MinimumScale);
            this.RouteMaxLatency = val;
            return changed;
        }

        public bool SetZeroSamplesInSet(bool val)
        {
            if (this.ZeroSamplesInSet == val)
                return false;

            this.ZeroSamplesInSet = val;
            return true;
        }

        public bool SetHasTimegraph(bool val)
        {
            if (this.HasTimegraph == val)
                return false;

            this.HasTimegraph = val;
            return true;
        }

        public bool SetHasAlert(bool val)
        {
            // While the state is unknown any value is stored and reported as a change, and the
            // cached value then overrides the collector lookup in HasAlert.
            if (hasAlert.HasValue && hasAlert == val)
                return false;
            else
                hasAlert = val;
            return true;
        }

        public bool SetHostNames(string alias, string dns)
        {
            // Host is written before the comparison, so the host object takes the new alias and
            // DNS name even when the call returns false.
            Host.AliasName = alias;
            Host.HostName = dns;

            var newName = Host.PreferredName;
            // Only a difference in the preferred name, not in alias or DNS alone, makes Name
            // change.
            if (!ToolbarDictionary.IncreaseConfig(Name, newName))
                return false;
            Console.WriteLine(string.Format("Adjusts host name \"{0}\" renamed to \"{1}\"", Name, newName));
            Name = newName;
            return true;
        }

        /// <summary>
        /// ClearStats passes DateTime.MinValue for both ends to mark that no time range is known.
        /// </summary>
        public void SetTimeRange(DateTime start, DateTime end)
        {
            StartTime = start;
            EndTime = end;
        }
    }
}
