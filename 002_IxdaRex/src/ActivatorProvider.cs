/*
 * Keeps an ordered list of hops for a traced route, reconciles it with host lists from a
 * collector, merges stat results into each hop, and raises HopsChanged with only the zero-based
 * indices of the hops that changed. Updates are queued in pendingUpdates by host ID, or under key
 * -1 for a full reload, and signalled through updateSignal. They are drained on a long-running
 * background loop started by Start, or on the caller's thread by Refresh and ReloadNow. The update
 * paths change the hop list under hopsLock and raise their events after the lock is released.
 * SetCollector must be called and GetTargetHost and HostHasTimegraph assigned before updates run,
 * because ProcessPending returns early without a collector and ApplyRoute and RecalculateHops call
 * both delegates unconditionally.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Settings;

namespace IxdaRex
{
    public sealed class ActivatorProvider
    {
        public static float MinimumScale = 0.005f;

        /// <summary>
        /// One queued request: the stat time it refers to and, optionally, a route of host IDs to
        /// apply together with the fetched results.
        /// </summary>
        public sealed class PendingUpdate
        {
            public DateTime StatDate { get; set; }
            public int[] Route { get; set; }
        }

        /// <summary>
        /// Before each wait for a signal, the background loop sleeps this long unless the time
        /// range is following the latest data, and a zero or negative value turns the delay off.
        /// </summary>
        private TimeSpan statUpdateDebounceWait = TimeSpan.FromMilliseconds(50d);
        private readonly CancellationTokenSource shutdownCancellation = new CancellationTokenSource();
        /// <summary>
        /// Keyed by host ID, with -1 reserved for a full reload, and queuing the same host again
        /// replaces its earlier entry so one host is never fetched twice in a pass.
        /// </summary>
        private readonly ConcurrentDictionary<int, PendingUpdate> pendingUpdates = new ConcurrentDictionary<int, PendingUpdate>(2, 200);

        private ActionSite site;
        private ICollector collector;
        /// <summary>
        /// Index i holds hop number i + 1, and every changed-hop dictionary passed to HopsChanged
        /// is keyed by this zero-based index.
        /// </summary>
        private readonly List<ActionInfo> hops = new List<ActionInfo>();
        private readonly object hopsLock = new object();
        /// <summary>
        /// Starts at 1 and is replaced by RecalculateHops with the largest hop Maximum, starting
        /// from 0, so hops whose Maximum is NaN never raise it.
        /// </summary>
        private float maxLatency = 1f;
        private bool hasNoPackets;
        private bool running;
        /// <summary>
        /// Created signalled, so the loop's first wait passes at once, and because each Set
        /// releases a single wait, several updates queued before the loop wakes are handled in one
        /// pass.
        /// </summary>
        private readonly AutoResetEvent updateSignal = new AutoResetEvent(true);
        private CancellationTokenSource updateCancellation;

        public AddinFactory TimeRange
        {
            get
            {
                return site.dhi;
            }
        }

        public TimeSpan StatUpdateDebounceWait
        {
            get
            {
                return statUpdateDebounceWait;
            }
            set
            {
                statUpdateDebounceWait = value;
            }
        }
        public TextFileType ColDefs { get; private set; }
        public Func<IHost> GetTargetHost { get; set; }
        public Func<IHost, bool> HostHasTimegraph { get; set; }

        public event Action<string> Message;
        public event SolutionScope HopActivated;
        public event RegistryType HopsChanged;
        public event Action<Exception> UpdateFailed;

        public ActivatorProvider(ActionSite a, TextFileType b)
        {
            site = a;
            ColDefs = b;
        }
        public DisplaySettings DisplaySettings
        {
            get
            {
                return site.dhf;
            }
        }
        public int HopCount
        {
            get
            {
                return hops.Count;
            }
        }
        public float MaxLatency
        {
            get
            {
                return maxLatency;
            }
        }
        public bool HasNoPackets
        {
            get
            {
                return hasNoPackets;
            }
        }
        /// <summary>
        /// Throws when already running, otherwise creates a fresh cancellation source that
        /// RunUpdateThread reads when the long-running task begins; the task handle is not kept.
        /// </summary>
        public void Start()
        {
            if (running)
            {
                throw new Exception(BuilderResolver.IncreaseConfig(116353));
            }
            running = true;
            updateCancellation = new CancellationTokenSource();
            var task = Task.Factory.StartNew(RunUpdateThread, TaskCreationOptions.LongRunning);
        }
        /// <summary>
        /// Cancelling only marks the token, and the loop sees it once its current wait on
        /// updateSignal ends, for example on the next queued update or on Shutdown's signal.
        /// </summary>
        public void Stop()
        {
            running = false;
            if (updateCancellation != null)
            {
                updateCancellation.Cancel();
            }
            updateCancellation = null;
        }
        public void SetCollector(ICollector a)
        {
            collector = a;
        }
        /// <summary>
        /// IHost is an interface, so == here compares references: the target counts as reached only
        /// when the last hop holds the same host object that GetTargetHost returns.
        /// </summary>
        public bool IsTargetReached
        {
            get
            {
                if (HopCount <= 0)
                {
                    return false;
                }
                return hops.Last().Host == GetTargetHost();
            }
        }
        /// <summary>
        /// Returns the live hop list rather than a copy, so callers see every later change made by
        /// the update paths.
        /// </summary>
        public List<ActionInfo> GetHops()
        {
            return hops;
        }
        /// <summary>
        /// Builds header lines whose labels are right-aligned to the longest label, then a blank
        /// line, then a table made of a header row and one row per hop from FormatHopRow. Every
        /// column except the last is left-padded to its widest cell, so labels of length 4 and 7
        /// both print 7 wide.
        /// </summary>
        public string GetSummaryText()
        {
            var list = new List<string>();
            var header = new List<List<string>>
            {
                new List<string>
                {
                    BuilderResolver.IncreaseConfig(117252),
                    GetTargetHost().PreferredName
                },
                new List<string>
                {
                    BuilderResolver.IncreaseConfig(117277),
                    GetTargetHost().IPAddress.ToString()
                },
                new List<string>
                {
                    BuilderResolver.IncreaseConfig(117284),
                    TextFileFactory.IncreaseConfig(TimeRange.FocusStart.ToLocalTime().ToString(BuilderResolver.IncreaseConfig(3928)), BuilderResolver.IncreaseConfig(117305), TimeRange.FocusEnd.ToLocalTime().ToString(BuilderResolver.IncreaseConfig(3928)))
                }
            };
            int labelWidth = header.Max(GetLabelLength);
            list.AddRange(header.Select(x => TextFileFactory.IncreaseConfig(x[0].PadLeft(labelWidth), BuilderResolver.IncreaseConfig(3708), x[1])));
            list.Add(string.Empty);
            var table = new List<List<string>>
            {
                new List<string>
                {
                    BuilderResolver.IncreaseConfig(4493),
                    BuilderResolver.IncreaseConfig(117312),
                    BuilderResolver.IncreaseConfig(95415),
                    BuilderResolver.IncreaseConfig(94834),
                    BuilderResolver.IncreaseConfig(94985),
                    BuilderResolver.IncreaseConfig(94669),
                    BuilderResolver.IncreaseConfig(117321)
                }
            };
            table.AddRange(hops.Select(FormatHopRow));
            // This is a deferred query, so each ElementAt call below reruns it and recomputes the
            // column maximum from the whole table.
            IEnumerable<int> columnWidths = table[0].Select((s, column) => table.Max(row => row[column].Length));
            // The last column is never padded, so host names carry no filler, and TrimEnd removes
            // any trailing spaces left by the joined cells.
            list.AddRange(table.Select(row => string
                .Join(BuilderResolver.IncreaseConfig(117433), row.Select((cell, column) => column < row.Count - 1 ? cell.PadLeft(columnWidths.ElementAt(column)) : cell))
                .TrimEnd()));
            return string.Join(Environment.NewLine, list);
        }
        /// <summary>
        /// Applies the route under the lock but does not run RecalculateHops, so hops receive the
        /// MaxLatency and no-packet flags from the previous recalculation. The event fires only
        /// when someone subscribes and at least one hop changed.
        /// </summary>
        public void UpdateRoute(int[] a)
        {
            var dictionary = new Dictionary<int, ActionInfo>();
            lock (hopsLock)
            {
                ApplyRoute(a, dictionary);
            }
            if (HopsChanged == null)
            {
                return;
            }
            if (dictionary.Count <= 0)
            {
                return;
            }
            HopsChanged(HopCount, dictionary, MaxLatency, hasNoPackets);
        }
        /// <summary>
        /// Returns without touching hops when there are no stats. Otherwise it applies any route in
        /// the result first, so the hop list matches the result before stats are matched to hops by
        /// HostID. RecalculateHops can then add further indices to the same dictionary.
        /// </summary>
        public void UpdateStats(IRouteHostStats a)
        {
            if (a.Stats == null || a.Stats.Length == 0)
            {
                return;
            }
            var dictionary = new Dictionary<int, ActionInfo>();
            lock (hopsLock)
            {
                if (a.RouteHosts != null)
                {
                    ApplyRoute(a.RouteHosts, dictionary);
                }
                for (int i = 0; i < hops.Count; i++)
                {
                    ActionInfo hop = hops[i];
                    // The hop is copied into a local so the lambda captures this iteration's hop;
                    // each hop scans the stat array, taking the first stat whose HostID matches.
                    IRouteHostStat routeHostStat = a.Stats.FirstOrDefault(x => hop.Host.HostID == x.HostID);
                    if (routeHostStat != null && hop.UpdateStats(routeHostStat))
                    {
                        dictionary[i] = hop;
                    }
                }
                RecalculateHops(dictionary);
            }
            if (HopsChanged == null)
            {
                return;
            }
            if (dictionary.Count <= 0)
            {
                return;
            }
            HopsChanged(HopCount, dictionary, maxLatency, hasNoPackets);
        }
        /// <summary>
        /// The first pass finds the largest Maximum and whether any hop has packets. The second
        /// pass gives each hop its nearest earlier and later neighbours that have a non-NaN Average
        /// and good packets, paired with their distance. For hops 0 to 3 where hop 1's average is
        /// NaN, hop 2's previous neighbour is hop 0 at distance 2, and a hop with no qualifying
        /// neighbour gets the default ActionService.
        /// </summary>
        private void RecalculateHops(Dictionary<int, ActionInfo> a)
        {
            float num = 0f;
            bool flag = true;
            foreach (var current in hops)
            {
                if (current.Maximum > num)
                {
                    num = current.Maximum;
                }
                if (current.TotalPacketCount > 0)
                {
                    flag = false;
                }
            }
            maxLatency = num;
            hasNoPackets = flag;
            for (int i = 0; i < HopCount; i++)
            {
                ActionService previous = default(ActionService);
                for (int j = i - 1; j >= 0; j--)
                {
                    if (!float.IsNaN(hops[j].Average))
                    {
                        if (hops[j].GoodPacketCount > 0)
                        {
                            previous = new ActionService(i - j, hops[j].Average);
                            break;
                        }
                    }
                }
                ActionService next = default(ActionService);
                for (int j = i + 1; j < HopCount; j++)
                {
                    if (!float.IsNaN(hops[j].Average))
                    {
                        if (hops[j].GoodPacketCount > 0)
                        {
                            next = new ActionService(j - i, hops[j].Average);
                            break;
                        }
                    }
                }
                // Each setter sits in its own if rather than a short-circuit chain, so all four
                // run on every hop and any one reporting a change records the hop's index.
                bool flag2 = false;
                if (hops[i].SetServices(previous, next))
                {
                    flag2 = true;
                }
                if (hops[i].SetRouteMaxLatency(num))
                {
                    flag2 = true;
                }
                if (hops[i].SetZeroSamplesInSet(flag))
                {
                    flag2 = true;
                }
                if (hops[i].SetHasTimegraph(HostHasTimegraph(hops[i].Host)))
                {
                    flag2 = true;
                }
                if (flag2)
                {
                    a[i] = hops[i];
                }
            }
        }
        /// <summary>
        /// Fetches the hosts for the route IDs, then trims or extends the hop list to the same
        /// length, with new hops numbered HopCount + 1 and their stats cleared. Each hop then
        /// receives its host, its one-based number and whether it is the target, compared by
        /// reference, and only hops where UpdateHost reports a change are recorded. Removed hops
        /// never appear in the dictionary, so listeners learn of them only through the HopCount
        /// argument.
        /// </summary>
        private void ApplyRoute(int[] a, Dictionary<int, ActionInfo> b)
        {
            IHost[] hosts = collector.GetHosts(a);
            int num = hosts.Length;
            while (HopCount > num)
            {
                hops.RemoveAt(HopCount - 1);
            }
            while (HopCount < num)
            {
                var hop = new ActionInfo(HopCount + 1);
                hop.ClearStats();
                hops.Add(hop);
            }
            IHost target = GetTargetHost();
            ushort index = 0;
            while (index < HopCount)
            {
                ActionInfo hop = hops[index];
                IHost host = hosts[index];
                hop.Collector = collector;
                var changed = hop.UpdateHost(index + 1, host == target, host);
                if (changed)
                {
                    b[index] = hop;
                }
                index++;
            }
            // The return values are ignored here, so pushing the latency scale and no-packet flag
            // never marks a hop as changed.
            foreach (var current in hops)
            {
                current.SetRouteMaxLatency(MaxLatency);
                current.SetZeroSamplesInSet(hasNoPackets);
            }
        }
        /// <summary>
        /// Sets the alert flag on hops carrying the given host ID and stops at the first one whose
        /// flag actually changes; hops with that ID whose flag was already set are passed over.
        /// </summary>
        public void SetHostOption(int a, bool b)
        {
            Dictionary<int, ActionInfo> changed = null;
            lock (hopsLock)
            {
                for (int i = 0; i < hops.Count; i++)
                {
                    if (hops[i].Host.HostID == a)
                    {
                        if (hops[i].SetHasAlert(b))
                        {
                            changed = new Dictionary<int, ActionInfo>
                            {
                                {
                                    i,
                                    hops[i]
                                }
                            };
                            break;
                        }
                    }
                }
            }
            if (changed == null)
            {
                return;
            }
            if (HopsChanged == null)
            {
                return;
            }
            HopsChanged(HopCount, changed, maxLatency, hasNoPackets);
        }
        /// <summary>
        /// Works like SetHostOption, but for the host names, and stops at the first matching hop
        /// whose names change.
        /// </summary>
        public void SetHostText(int a, string b, string c)
        {
            Dictionary<int, ActionInfo> changed = null;
            lock (hopsLock)
            {
                for (int i = 0; i < hops.Count; i++)
                {
                    if (hops[i].Host.HostID == a)
                    {
                        if (hops[i].SetHostNames(b, c))
                        {
                            changed = new Dictionary<int, ActionInfo>
                            {
                                {
                                    i,
                                    hops[i]
                                }
                            };
                            break;
                        }
                    }
                }
            }
            if (changed == null)
            {
                return;
            }
            if (HopsChanged == null)
            {
                return;
            }
            HopsChanged(HopCount, changed, maxLatency, hasNoPackets);
        }
        /// <summary>
        /// Copies the hop list under the lock and calls HostHasTimegraph outside it, so the
        /// reported indices are positions in that copy.
        /// </summary>
        public void RefreshTimegraphs()
        {
            var dictionary = new Dictionary<int, ActionInfo>();
            List<ActionInfo> list;
            lock (hopsLock)
            {
                list = hops.ToList();
            }
            for (int i = 0; i < list.Count; i++)
            {
                var current = list[i];
                if (current.SetHasTimegraph(HostHasTimegraph(current.Host)))
                {
                    dictionary.Add(i, current);
                }
            }
            if (HopsChanged == null)
            {
                return;
            }
            if (dictionary.Count <= 0)
            {
                return;
            }
            HopsChanged(HopCount, dictionary, maxLatency, hasNoPackets);
        }
        /// <summary>
        /// Takes a zero-based index and reports the hop's host together with its one-based hop
        /// number.
        /// </summary>
        public void ActivateHop(int a)
        {
            HopActivated(hops[a].Host, a + 1);
        }
        /// <summary>
        /// Matches the host by reference and returns 0 when it is not on the route; real hop
        /// numbers start at 1, so 0 cannot be mistaken for one.
        /// </summary>
        public int GetHop(IHost a)
        {
            foreach (var current in hops)
            {
                if (current.Host == a)
                {
                    return current.Hop;
                }
            }
            return 0;
        }
        public void QueueHostUpdate(int a, DateTime b, int[] c)
        {
            pendingUpdates[a] = new PendingUpdate
            {
                StatDate = b,
                Route = c
            };
            updateSignal.Set();
        }
        /// <summary>
        /// Per-host entries are dropped because the full reload under key -1 fetches stats for
        /// every host anyway.
        /// </summary>
        public void QueueFullUpdate(DateTime a)
        {
            pendingUpdates.Clear();
            pendingUpdates[-1] = new PendingUpdate
            {
                StatDate = a
            };
            updateSignal.Set();
        }
        /// <summary>
        /// Processes the queue on the caller's thread using the shutdown token. The background loop
        /// may drain the same entries, and TryRemove makes sure each entry is handled by only one
        /// of them.
        /// </summary>
        public void ReloadNow(DateTime a)
        {
            QueueFullUpdate(a);
            Refresh();
        }
        public void Refresh()
        {
            ProcessPending(shutdownCancellation.Token);
        }
        /// <summary>
        /// Removes each entry from a snapshot of the queue with TryRemove. Key -1, or a host that
        /// is not on the route and has no route of its own, switches to a full fetch and stops the
        /// scan, so later snapshot entries stay queued for a following pass. StatDate only decides
        /// which entry's route is kept; the query itself always spans FocusStart to FocusEnd.
        /// </summary>
        private void ProcessPending(CancellationToken a)
        {
            if (collector == null)
            {
                return;
            }
            var list = new List<int>();
            var array = pendingUpdates.ToArray();
            var dateTime = DateTime.MinValue;
            bool flag = false;
            int[] route = null;
            foreach (var keyValuePair in array)
            {
                PendingUpdate info;
                if (!pendingUpdates.TryRemove(keyValuePair.Key, out info))
                {
                    continue;
                }
                if (keyValuePair.Key == -1)
                {
                    flag = true;
                    break;
                }
                list.Add(keyValuePair.Key);
                if (hops.FirstOrDefault((ActionInfo x) => x.Host.HostID == keyValuePair.Key) == null && info.Route == null)
                {
                    flag = true;
                    break;
                }
                // Only an entry that raises the newest date can replace the route, and one without
                // a route leaves the earlier route in place.
                if (info.StatDate > dateTime)
                {
                    dateTime = info.StatDate;
                    if (info.Route != null)
                    {
                        route = info.Route;
                    }
                }
            }
            var dateTime3 = site.dhi.FocusEnd;
            var dateTime2 = site.dhi.FocusStart;
            IRouteHostStats routeHostStats = null;
            if (flag)
            {
                routeHostStats = collector.GetTraceStats(dateTime2, dateTime3, ColDefs.StatDefs.dyn());
            }
            else if (list.Count > 0)
            {
                routeHostStats = collector.GetTraceStatsByHostIDs(list.ToArray(), dateTime2, dateTime3, ColDefs.StatDefs.dyn());
            }
            // Checked after the fetch, so a result that arrives after cancellation is dropped
            // instead of being applied to the hops.
            if (a.IsCancellationRequested)
            {
                return;
            }
            if (routeHostStats != null)
            {
                routeHostStats.SetStatDefs(ColDefs.StatDefs);
                // When the result has no route, the queued route is used so UpdateStats can
                // realign the hops; if both are null, the hop list keeps its current shape.
                if (routeHostStats.RouteHosts == null)
                {
                    routeHostStats.RouteHosts = route;
                }
                UpdateStats(routeHostStats);
            }
        }
        /// <summary>
        /// Each pass may first sleep for the debounce time, since the ManualResetEvent is never set
        /// and WaitOne simply times out, and then waits for updateSignal. A signal raised during
        /// that sleep stays set, so a burst of updates inside the window merges into one pass. The
        /// loop ends on cancellation, on a closed collector or on OperationCanceledException, while
        /// any other exception goes to UpdateFailed and the loop carries on.
        /// </summary>
        private void RunUpdateLoop(CancellationTokenSource a)
        {
            Thread.CurrentThread.Name = BuilderResolver.IncreaseConfig(117354);
            var manualResetEvent = new ManualResetEvent(false);
            while (!a.IsCancellationRequested)
            {
                try
                {
                    if (StatUpdateDebounceWait.Ticks > 0L)
                    {
                        if (!TimeRange.IsFollowingLatest)
                        {
                            manualResetEvent.WaitOne(StatUpdateDebounceWait);
                        }
                    }
                    updateSignal.WaitOne();
                    if (a.IsCancellationRequested)
                    {
                        return;
                    }
                    // With no collector or an empty queue, the loop goes back to waiting; this is
                    // what the first pass does when it meets the initially set signal.
                    if (collector == null || pendingUpdates.Count == 0)
                    {
                        continue;
                    }
                    if (collector.GetStatus() == CollectorStatus.Closed)
                    {
                        return;
                    }
                    ProcessPending(a.Token);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (Exception obj)
                {
                    UpdateFailed(obj);
                }
            }
        }
        /// <summary>
        /// Setting the signal wakes the loop from its wait so it can see the cancelled token, and
        /// cancelling shutdownCancellation makes a Refresh already running drop its fetched result.
        /// </summary>
        public void Shutdown()
        {
            updateSignal.Set();
            shutdownCancellation.Cancel();
            if (updateCancellation != null)
            {
                updateCancellation.Cancel();
            }
        }
        private void RunUpdateThread()
        {
            RunUpdateLoop(updateCancellation);
        }
        /// <summary>
        /// Returns the length of the label, the first cell of a header pair, which GetSummaryText
        /// uses to align the header lines.
        /// </summary>
        private static int GetLabelLength(List<string> a)
        {
            return a[0].Length;
        }
        /// <summary>
        /// Builds cells in the same order as the summary's header row, with NaN statistics shown as
        /// placeholder text. Loss is rounded with Math.Round's default to-even rule, so 2.5 percent
        /// prints as 2.
        /// </summary>
        private static List<string> FormatHopRow(ActionInfo a)
        {
            return new List<string>
            {
                a.Hop.ToString(),
                a.TotalPacketCount.ToString(),
                Math.Round((double)a.PacketLossPercent).ToString(),
                float.IsNaN(a.Minimum) ? BuilderResolver.IncreaseConfig(4225) : a.Minimum.ToString(BuilderResolver.IncreaseConfig(117405)),
                float.IsNaN(a.Maximum) ? BuilderResolver.IncreaseConfig(4225) : a.Maximum.ToString(BuilderResolver.IncreaseConfig(117405)),
                float.IsNaN(a.Average) ? BuilderResolver.IncreaseConfig(4225) : a.Average.ToString(BuilderResolver.IncreaseConfig(117405)),
                string.Format(BuilderResolver.IncreaseConfig(117414), a.Host.PreferredName, PackageResolver.dyi(a.Host.IPAddress))
            };
        }
    }
}
