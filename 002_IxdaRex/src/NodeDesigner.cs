/*
 * Keeps the time window, hop count and latency scale for one host's latency graph, and turns that
 * host's collected data into plot-ready bins. PasteOn binds the instance to a collector, host and
 * shared view timing. It must run first, because most members read UpdateTrace, Host or
 * GraphTemporals. RebuildDatabase starts a background loop that waits on signalLoad. Each
 * ViewChanged raised by the view setters sets that signal, and the loop then calls StartRotation
 * to snapshot the view and, through SetViewState, merge fetched buckets into a cache keyed by tick
 * time. GetNodeBuckets and GetLatencyScale read that cache on demand, and HideOptions cancels and
 * wakes the loop so it exits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Seldevel;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Licensing;
using Seldevel.Settings;
using Seldevel.Utils;

namespace IxdaRex
{
    public sealed class NodeDesigner
    {
        /// <summary>
        /// Last PreferredName seen by UpdateDisplayName. Starting empty means the first real name
        /// always counts as a change.
        /// </summary>
        private string hostname = string.Empty;
        private int hopNumber;
        /// <summary>
        /// Starts at -1 and the setter accepts only positive values, so it is never zero. Until a
        /// positive value is set, StartRotation does nothing and HopInterval is negative.
        /// </summary>
        private int numberOfHops = -1;
        /// <summary>
        /// Cache of loaded buckets. Its Buckets collection is also the lock object for every read
        /// and write, because the loader task writes it while other callers read it.
        /// </summary>
        private FileLoader points = new FileLoader();
        /// <summary>
        /// Settings last applied by SetViewState. StartRotation skips a load when a new capture is
        /// not different from this.
        /// </summary>
        private PaneSettings lastSettings = new PaneSettings();
        /// <summary>
        /// Set once by RebuildDatabase and never reset, so only one loader task is ever started,
        /// even after that loop ends.
        /// </summary>
        private bool loaderStarted;
        private TimeSpan requestPeriod;
        /// <summary>
        /// Zero ticks means the view follows the present: the ViewRightTime getter then returns
        /// DateTime.UtcNow.
        /// </summary>
        private DateTime viewRightTime;
        private DateTime oldestPossibleTime;
        private DateTime mostRecentTime;
        private float maxLatency;
        /// <summary>
        /// Bin array kept between GetNodeBuckets calls and reallocated only when the hop count
        /// changes.
        /// </summary>
        private RegistryStream[] bins;
        private ICollector updateTrace;
        private IHostEvents hostEvents;
        /// <summary>
        /// Comments are fetched lazily. This flag is raised when UpdateTrace changes or the
        /// collector reports a comment change.
        /// </summary>
        private bool needToReloadComments = true;
        private List<IComment> comments = new List<IComment>();
        private bool initializing;
        /// <summary>
        /// Both start as NaN, which never compares equal, so the first GetLatencyScale call always
        /// computes a fresh scale.
        /// </summary>
        private float lastMaxLatency = float.NaN;
        private double lastColumnHeight = double.NaN;
        private TextFile currentTextFile;

        /// <summary>
        /// Created signalled, so the loader's first WaitOne returns at once and one load runs as
        /// soon as the loop starts. As an AutoResetEvent, several Set calls made before the loop
        /// waits again wake it only once.
        /// </summary>
        private AutoResetEvent signalLoad = new AutoResetEvent(true);
        private CancellationTokenSource ctSource = new CancellationTokenSource();

        public NodeDesigner()
        {}

        public ActionProvider TickMarks { get;  private set; }
        public ImageDictionary InvokeOnMainThread { get; set; }

        public event DialogSet LoadError;
        public event TextFileTree LoadingChanged;
        public event ControlContext DataLoaded;
        public event ClientManager ViewChanged;
        public event ImageService MaxLatencyChanged;
        public event AspectFactory MostRecentTimeChanged;
        public event EventHandler<ushort> HopNumberChanged;
        public event Action Refreshed;
        public event ActivityProvider HopChanged;
        public event Action<NodeDesigner> HideRequested;
        public event Action<NodeDesigner> InitializingChanged;

        /// <summary>
        /// When set, this delegate replaces MaxLatency as the value GetEffectiveMaxLatency returns.
        /// </summary>
        public ImageHelper MaxLatencyProvider;

        /// <summary>
        /// Replacing the collector marks the cached comment list stale, so the next fetch with
        /// reload asks the new collector.
        /// </summary>
        public ICollector UpdateTrace
        {
            get { return updateTrace; }
            set
            {
                updateTrace = value;
                needToReloadComments = true;
            }
        }

        public QueueSerializer GraphTemporals { get; private set; }
        public IHost Host { get; private set; }

        // For external calls
        public string Key { get; private set; }
        public LicenseStatusMode EffectiveMode { get; private set; }
        
        public bool Loaded
        {
            get { return UpdateTrace.GetStatus() == CollectorStatus.Running; }
        }

        public string DisplayName
        {
            get
            {
                if ((Host != null) && (Host.PreferredName != null) && (Host.HostName != "0.0.0.0"))
                {
                    return Host.PreferredName;
                }
                if ((Host == null) || IPAddressTypes.IsMulticast(Host.IPAddress))
                {
                    return Utils.DefaultMulticastName;
                }
                return IPAddressTypes.ToDisplayString(Host.IPAddress);
            }
        }

        public int HopNumber
        {
            get { return hopNumber; }
            set
            {
                // Both events fire only on a real change. The (ushort) cast keeps the low 16 bits,
                // so a value outside 0..65535 reaches HopNumberChanged altered while HopChanged
                // gets the int.
                if (value != hopNumber)
                {
                    hopNumber = value;
                    var numberHandler = HopNumberChanged;
                    if (numberHandler != null)
                    {
                        numberHandler(this, (ushort)HopNumber);
                    }
                    var hopHandler = HopChanged;
                    if (hopHandler != null)
                    {
                        hopHandler(HopNumber, Host);
                    }
                }
            }
        }

        public Func<bool> IsJitterEnabled { get; set; }

        public bool JitterEnabled
        {
            get
            {
                // Yields false when no IsJitterEnabled delegate is set.
                bool? enabled = IsJitterEnabled?.Invoke();
                return enabled.HasValue && enabled.Value;
            }
        }

        public void UpdateDisplayName()
        {
            // Raises HopChanged only when Host.PreferredName differs from the last name seen.
            // ShowColumnHeader calls this on host-name events.
            if (Host.PreferredName != hostname)
            {
                hostname = Host.PreferredName;
                var handler = HopChanged;
                if (handler != null)
                {
                    handler(HopNumber, Host);
                }
            }
        }

        public TimeSpan RequestPeriod
        {
            get { return requestPeriod; }
            set
            {
                if (value != requestPeriod)
                {
                    requestPeriod = value;
                    
                    // Passes the ViewRightTime property, so with an unset right edge the handler
                    // receives the current UTC time rather than the raw field.
                    var handler = ViewChanged;
                    if (handler != null)
                    {
                        handler(this, ViewRightTime, RequestPeriod);
                    }
                }
            }
        }

        public DateTime ViewRightTime
        {
            get
            {
                if (viewRightTime.Ticks > 0)
                {
                    return viewRightTime;
                }
                return DateTime.UtcNow;
            }

            set
            {
                // The handler gets the raw field. Every ViewChanged also reaches OnViewChanged
                // (subscribed in PasteOn), which wakes the loader.
                if (viewRightTime != value)
                {
                    viewRightTime = value;
                    
                    var handler = ViewChanged;
                    if (handler != null)
                    {
                        handler(this, viewRightTime, requestPeriod);
                    }
                }
            }
        }

        public string RequestPeriodString
        {
            get
            {
                // A view bound at DateTime.MinValue or MaxValue is treated as unset, and only the
                // period text is returned.
                if (GraphTemporals.ViewStart == DateTime.MinValue || GraphTemporals.ViewStart == DateTime.MaxValue
                    || GraphTemporals.ViewEnd == DateTime.MinValue || GraphTemporals.ViewEnd == DateTime.MaxValue)
                {
                    return RequestPeriod.ToDisplayString();
                }
                DateTime start = GraphTemporals.ViewStart.ToLocalTime();
                DateTime end = GraphTemporals.ViewEnd.ToLocalTime();
            	
            	// Set only when the view spans exactly one hour, and passed on to both FormatTime
            	// calls.
            	bool lengthCheckRequested = false;
                if ((end - start) == TimeSpan.FromHours(1))
                {
                    lengthCheckRequested = true;
                }

                // Each time's age relative to local now is cut to whole days by Truncate before
                // formatting. The result has two lines: the period, then "from to".
                string fromString = ActionProvider.FormatTime(start, (DateTime.Now - start).Truncate(TimeSpan.FromDays(1)), lengthCheckRequested);
                string toString = ActionProvider.FormatTime(end, (DateTime.Now - end).Truncate(TimeSpan.FromDays(1)), lengthCheckRequested);

                return string.Format("{0}\n{1} to {2}", RequestPeriod.ToDisplayString(), fromString, toString);
            }
        }

        /// <summary>
        /// Clamps a proposed right edge. The left edge may start up to 20% of a period before
        /// OldestPossibleTime, and the right edge may not pass MostRecentTime. Example: period 10
        /// min, oldest 12:00 gives a floor of 11:58; time 12:05 puts the left edge at 11:55, so the
        /// result becomes 12:08. The MostRecentTime check runs last, so it wins when both apply,
        /// and it is skipped while MostRecentTime is MinValue.
        /// </summary>
        public DateTime Normalized(DateTime time)
        {
            DateTime selectedDate = time - RequestPeriod;
            var blue = (long)(RequestPeriod.Ticks * 0.2f);
            DateTime fromFuture = OldestPossibleTime.AddTicks(-blue);
            if (selectedDate < fromFuture)
            {
                time = fromFuture + RequestPeriod;
            }
            if (time > MostRecentTime)
            {
                if (MostRecentTime != DateTime.MinValue)
                {
                    time = MostRecentTime;
                }
            }
            return time;
        }

        public void Reload()
        {
            // Unpins a fixed period before jumping to the newest data. The ViewRightTime
            // assignment in MoveToMostRecent raises ViewChanged if the edge actually moves.
            if (GraphTemporals.PeriodMode == QueueSerializer.StreamEditor.Fixed)
            {
                GraphTemporals.PeriodMode = QueueSerializer.StreamEditor.Latest;
            }
            GraphTemporals.UseDefaultViewPeriod = true;
            MoveToMostRecent();
        }

        public void MoveToMostRecent()
        {
            ViewRightTime = MostRecentTime;
        }

        /// <summary>
        /// Raises ViewChanged with unchanged values, which wakes the loader without altering the
        /// view.
        /// </summary>
        public void PostNotification()
        {
            var handler = ViewChanged;
            if (handler != null)
            {
                handler(this, viewRightTime, requestPeriod);
            }
        }

        public DateTime ViewLeftTime
        {
            get
            {
                // Guards the subtraction, because subtracting a period from DateTime.MinValue
                // would throw ArgumentOutOfRangeException.
                if (ViewRightTime == DateTime.MinValue)
                {
                    return DateTime.MinValue;
                }
                return ViewRightTime - RequestPeriod;
            }
        }

        /// <summary>
        /// Plain storage with no change event, unlike MostRecentTime.
        /// </summary>
        public DateTime OldestPossibleTime
        {
            get { return oldestPossibleTime; }
            set { oldestPossibleTime = value; }
        }

        public DateTime MostRecentTime
        {
            get { return mostRecentTime; }
            set
            {
                if (mostRecentTime != value)
                {
                    mostRecentTime = value;
                    var handler = MostRecentTimeChanged;
                    if (handler != null)
                    {
                        handler(value);
                    }
                }
            }
        }

        public int NumberOfHops
        {
            get { return numberOfHops; }
            set
            {
                // Zero and negative counts are ignored silently. Among other uses, this keeps
                // HopInterval free of division by zero.
                if (value > 0)
                {
                    if (numberOfHops != value)
                    {
                        numberOfHops = value;
                        var handler = ViewChanged;
                        if (handler != null)
                        {
                            handler(this, ViewRightTime, RequestPeriod);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps a time to a fractional hop position across the window. Example: with a 60 s period
        /// and 30 hops, a time 15 s after the left edge gives 15/60*30 = 7.5. The result is 0 for a
        /// zero-length window.
        /// </summary>
        public double TimeToPosition(DateTime time)
        {
            if (ViewRightTime == ViewLeftTime)
            {
                return 0;
            }
            return (time - ViewLeftTime).TotalSeconds / (ViewRightTime - ViewLeftTime).TotalSeconds * NumberOfHops;
        }
        
        public long HopInterval
        {
            get
            {
                // Integer tick division. Example: 10 min (6,000,000,000 ticks) over 300 hops gives
                // 20,000,000 ticks, which is 2 s.
                return RequestPeriod.Ticks / NumberOfHops;
            }
        }

        public float GetEffectiveMaxLatency()
        {
            if (MaxLatencyProvider != null)
            {
                return MaxLatencyProvider(this);
            }
            return MaxLatency;
        }

        public void RaiseMaxLatencyChanged()
        {
            // Reports the stored maxLatency, not the provider-adjusted value from
            // GetEffectiveMaxLatency.
            if (MaxLatencyChanged != null)
            {
                MaxLatencyChanged(maxLatency);
            }
        }

        public float MaxLatency
        {
            get { return maxLatency; }
            set
            {
                if (maxLatency != value)
                {
                    // Zero is ignored, so the scale never collapses to 0. PasteOn writes -1 into
                    // the field directly, without an event.
                    if (value != default(float))
                    {
                        maxLatency = value;
                        RaiseMaxLatencyChanged();
                    }
                }
            }
        }

        public bool Initializing
        {
            get { return initializing; }
            set
            {
                if (initializing != value)
                {
                    initializing = value;
                    var handler = InitializingChanged;
                    if (handler != null)
                    {
                        handler(this);
                    }
                }
            }
        }

        public static string BuildKey(string collectorId, int hostId)
        {
            // Example: collector "c1" with host 7 gives "c1-7".
            return string.Concat(collectorId, "-", hostId);
        }

        /// <summary>
        /// Handler for the host's HostNameChanged event. It updates only when the collector still
        /// knows the host, and UpdateDisplayName then reads the bound Host, not the one looked up
        /// here.
        /// </summary>
        private void ShowColumnHeader(IHostNameResolutionArgs args)
        {
            IHost host = UpdateTrace.GetHost(args.HostID);
            if (host != null)
            {
                UpdateDisplayName();
            }
        }

        public void PasteOn(ICollector targetView, IHost host, ImageOptions applicationOptions, QueueSerializer graphTemporals, LicenseStatusMode effectiveMode)
        {
            // Must come first, because hostEvents is obtained from UpdateTrace.
            this.UpdateTrace = targetView;
            hostEvents = UpdateTrace.GetHostEvents(host.HostID);
            hostEvents.HostNameChanged += ShowColumnHeader;
            UpdateTrace.CommentsChanged += OnCommentsChanged;
            EffectiveMode = effectiveMode;
            TickMarks = new ActionProvider(this, applicationOptions);
            GraphTemporals = graphTemporals;
            // View fields are written directly instead of through their setters, so binding raises
            // no ViewChanged. OnViewChanged is subscribed last for the same reason.
            viewRightTime = GraphTemporals.ViewEnd;
            requestPeriod = GraphTemporals.RequestPeriod;
            Key = BuildKey(targetView.CollectorId, host.HostID);
            Host = host;
            maxLatency = -1;
            // GraphTemporals reports MinValue when a bound is unknown. Both bounds then fall back
            // to the right edge just set, or to UtcNow if that edge has zero ticks.
            if (GraphTemporals.OldestPossibleTime != DateTime.MinValue)
            {
                oldestPossibleTime = GraphTemporals.OldestPossibleTime;
            }
            else
            {
                oldestPossibleTime = ViewRightTime;
            }
            if (GraphTemporals.MostRecentTime != DateTime.MinValue)
            {
                mostRecentTime = GraphTemporals.MostRecentTime;
            }
            else
            {
                mostRecentTime = ViewRightTime;
            }
            ViewChanged += OnViewChanged;
        }

        public void RebuildDatabase()
        {
            if (!loaderStarted)
            {
                loaderStarted = true;
                // Long-running task for the blocking wait loop. The task is not awaited, and
                // IncreaseQueue handles its own exceptions.
                var blue = Task.Factory.StartNew(IncreaseQueue, TaskCreationOptions.LongRunning);
            }
        }

        private void OnCommentsChanged(ICommentChangeArgs args)
        {
            needToReloadComments = true;
            // Raising ViewChanged also wakes the loader through OnViewChanged.
            PostNotification();
        }

        public void HideBookmark()
        {
            HideRequested(this);
        }

        public void ReplaceSolution()
        {
            var handler = Refreshed;
            if (handler != null)
            {
                handler();
            }
        }

        /// <summary>
        /// Sets the loader signal. The bool result is not used.
        /// </summary>
        public void CheckQuotaReadyForSelection()
        {
            var signaled = signalLoad.Set();
        }

        private Tuple<OutlineSite, PaneSettings> CaptureSettings()
        {
            // Everything is read under the bucket lock, so the cache bounds, the view state and
            // the range chosen by points.Selected come from one consistent moment.
            lock (points.Buckets)
            {
                PaneSettings blue = new PaneSettings
                {
                    OldestContained = points.OldestContained,
                    NewestContained  = points.NewestContained,
                    ViewLeftTicks = ViewLeftTime.Ticks,
                    ViewRightTicks = ViewRightTime.Ticks,
                    TicksPerPoint = HopInterval,
                    OldestPossibleTicks  = OldestPossibleTime.Ticks,
                    MostRecentTicks = MostRecentTime.Ticks,
                    PlotPointCount = NumberOfHops,
                    ViewPeriod = RequestPeriod,
                    JitterEnabled = JitterEnabled
                };
                // The range to request next, worked out by the cache from the current view and its
                // own contents.
                OutlineSite red = points.Selected(RequestPeriod, NumberOfHops, JitterEnabled, ViewLeftTime, ViewRightTime, OldestPossibleTime, MostRecentTime, HopInterval);
                return Tuple.Create(red, blue);
            }
        }

        private Tuple<OutlineSite, PaneSettings> CaptureSettingsWithTimeout()
        {
            return RunWithTimeout(CaptureSettings, TimeSpan.FromSeconds(6));
        }

        /// <summary>
        /// When delayedStart is true, a failed capture still leads to a full reload from an emptied
        /// cache. When it is false, a failed capture just ends the attempt.
        /// </summary>
        public void StartRotation(bool delayedStart)
        {
            if (NumberOfHops <= 0)
            {
                return;
            }

            Tuple<OutlineSite, PaneSettings> playerId = null;
            try
            {
                playerId = CaptureSettingsWithTimeout();
            }
            catch (TimeoutException)
            {
                if (!delayedStart)
                {
                    return;
                }
            }

            if (playerId != null)
            {
                OutlineSite newHorizontal = playerId.Item1;
                PaneSettings settingsNew = playerId.Item2;
                // Skips an empty or inverted range, and also skips when nothing in the snapshot
                // changed since the last applied load.
                if (newHorizontal.IsEmpty() || (newHorizontal.Start >= newHorizontal.End) || !lastSettings.IsDifferentFrom(settingsNew))
                {
                    return;
                }
                SetViewState(newHorizontal, settingsNew);
                // SetViewState has already written the cache bounds into settingsNew, so the next
                // comparison sees the cache as it now is.
                lastSettings = settingsNew;
            }
            else if (playerId == null && delayedStart)
            {
                // Clearing and recapturing happen under one lock hold; the Monitor lock is
                // re-entrant, so the inner CaptureSettings can take it again.
                lock (points.Buckets)
                {
                    points.Clear();
                    playerId = CaptureSettings();
                }
                SetViewState(playerId.Item1, playerId.Item2);
                lastSettings = playerId.Item2;
            }
        }

        private void IncreaseQueue()
        {
            ViewEditor.Log("start background loader task");
            try
            {
                while (true)
                {
                    // Blocks until the view changes, a notification is posted or HideOptions sets
                    // the signal.
                    signalLoad.WaitOne();
                    // Checked after every wake, so HideOptions (cancel, then Set) or a closed
                    // collector ends the loop.
                    if (ctSource.IsCancellationRequested || UpdateTrace.GetStatus() == CollectorStatus.Closed)
                    {
                        break;
                    }
                    StartRotation(false);
                }
            }
            catch (MethodType) { }
            catch (OperationCanceledException) { }
            catch (Exception e)
            {
                // Any other exception ends the loop and is reported through LoadError. Because
                // loaderStarted stays true, RebuildDatabase will not start a new loop.
                var blue = LoadError;
                if (blue != null)
                {
                    blue(e);
                }
            }
        }

        /// <summary>
        /// Fetches buckets for the site's range and merges them into the cache. It raises
        /// LoadingChanged around the work and DataLoaded afterwards, except when the collector has
        /// closed.
        /// </summary>
        private void SetViewState(OutlineSite site, PaneSettings settings)
        {
            var blue = LoadingChanged;
            if (blue != null)
            {
                blue(true);
            }

            DateTime start = new DateTime(site.Start);
            DateTime end = new DateTime(site.End);

            // Temporary expand if not in cache
            long fuchsia = settings.ViewPeriod.Ticks*5;
            // Keep window: the view widened by five view periods on each side. Cached buckets
            // outside it are dropped, and a request reaching outside it is replaced.
            long oldestKept = settings.ViewLeftTicks - fuchsia;
            long lime = settings.ViewRightTicks + fuchsia;
            if (UpdateTrace.GetStatus() == CollectorStatus.Closed)
            {
                return;
            }
            bool maroon = false;
            // For an out-of-range request, the view is fetched with a margin of one third of its
            // width, cut down to a whole number of points, and the cache is rebuilt. Example: a 10
            // min view with 7 s points gives a third of 200 s, reduced to 196 s on each side.
            if (start.Ticks < oldestKept || end.Ticks > lime)
            {
                maroon = true;
                long olive = (settings.ViewRightTicks - settings.ViewLeftTicks)/3;
                olive -= olive%settings.TicksPerPoint;
                start = new DateTime(settings.ViewLeftTicks - olive);
                end = new DateTime(settings.ViewRightTicks + olive);
                settings.NewestContained = long.MinValue;
                settings.OldestContained = long.MinValue;
            }
            // Fetched outside the lock so readers of the cache are not blocked during the request.
            var navy = UpdateTrace.GetDataPointBuckets(Host.HostID, start, end, settings.TicksPerPoint, settings.JitterEnabled);
            lock (points.Buckets)
            {
                // A change in point count, period or jitter mode makes the old buckets
                // incompatible, so the cache is emptied instead of trimmed.
                if (maroon || (points.PlotPointCount != settings.PlotPointCount) || points.ViewPeriod != settings.ViewPeriod || points.JitterEnabled != settings.JitterEnabled)
                {
                    points.Clear();
                }
                else
                {
                    int teal = 0;
                    int purple = 0;
                    // remove older ones
                    var silver = points.Buckets.Where(p => p.Key <= oldestKept);
                    // Newest key at or before the keep window's start. It is spared below, so one
                    // bucket that reaches into the window stays.
                    var gray = silver.MaxBy(p => p.Key);
                    // Removes from the front while the first key is before the keep window. The
                    // loop treats Keys as ascending by tick.
                    while ((points.Buckets.Count > 0) && ((points.Buckets.Keys[0] < oldestKept) && (points.Buckets.Keys[0] != gray.Key)))
                    {
                        points.Buckets.RemoveAt(0);
                        teal++;
                    }
                    while ((points.Buckets.Count > 0) && points.Buckets.Keys[points.Buckets.Count - 1] > lime)
                    {
                        points.Buckets.RemoveAt(points.Buckets.Count - 1);
                        purple++;
                    }
                }
                if (navy != null)
                {
                    foreach (var bucket in navy.Points)
                    {
                        // UnitNumber counts points back from the range end. Example: end 12:00:00
                        // with 2 s points and UnitNumber 3 gives the key 11:59:54. Assigning by
                        // key replaces any bucket already at that time.
                        long increment = settings.TicksPerPoint*bucket.UnitNumber;
                        DateTime pointTime = end - TimeSpan.FromTicks(increment);
                        points.Buckets[pointTime.Ticks] = bucket;
                    }
                }
                // The cache's bounds after merging, with long.MinValue when it is empty. The
                // caller stores these settings as lastSettings.
                settings.OldestContained = (points.Buckets.Count != 0) ? points.Buckets.Keys[0] : long.MinValue;
                settings.NewestContained = (points.Buckets.Count != 0) ? points.Buckets.Keys[points.Buckets.Count - 1] : long.MinValue;
                // Records what the cache now holds, so the next call can detect an incompatible
                // change.
                points.JitterEnabled = settings.JitterEnabled;
                points.PlotPointCount = settings.PlotPointCount;
                points.ViewPeriod = settings.ViewPeriod;
            }
            if (UpdateTrace.GetStatus() != CollectorStatus.Closed)
            {
                var green = this.LoadingChanged;
                if (green != null)
                {
                    green(false);
                }
                
                var orange = DataLoaded;
                if (orange != null)
                {
                    orange(Host.HostID);
                }
            }
        }

        /// <summary>
        /// Builds NumberOfHops + 2 bins, walking from the right edge back over the cached buckets.
        /// It fills each bin from the bucket covering it, sets connector values between neighbours,
        /// then rounds the peak latency to adjust MaxLatency. It returns an empty array when the
        /// right edge is MinValue or the cache is empty.
        /// </summary>
        public RegistryStream[] GetNodeBuckets()
        {
            float lastMax = 0;
            lock (points.Buckets)
            {
                DateTime zeroTime = ViewRightTime;
                if ((zeroTime != DateTime.MinValue) && (points.Buckets.Count != 0))
                {
                    int hopCount = NumberOfHops + 2;
                    if (bins == null || bins.Length != hopCount)
                    {
                        bins = new RegistryStream[hopCount];
                    }
                    for (int i = 0; i < bins.Length; i++)
                    {
                        RegistryStream bin = bins[i];
                        if (bin == null)
                        {
                            bin = new RegistryStream();
                            bins[i] = bin;
                        }
                        else
                        {
                            bin.ClearNeedConnection();
                        }
                    }
                    long timeIncrement = HopInterval;
                    var keys = points.Buckets.Keys;
                    if (keys.Count == 0)
                    {
                        return bins;
                    }
                    // Locates the cache entry for the last bin's start time. A negative search
                    // result is complemented, and if it lands past the end it is clamped to the
                    // last key.
                    long hopTime = HopToTime(hopCount - 1, timeIncrement);
                    int index = StubManager.BinarySearch(points.Buckets.Keys, hopTime);
                    if (index < 0)
                    {
                        // bitwise complement (If found, '~' = index. If not found, '~' = index of first point before bucket time).
                        index = ~index;
                        if (index == points.Buckets.Keys.Count)
                        {
                            // This is the last bit. it is <.
                            index--;
                        }
                    }
                    hopTime = points.Buckets.Keys[index];
                    var bucket = points.Buckets.Values[index];
                    int lastStartPoint = -1;
                    // Bins are filled right to left while index only moves backward. Each bin's
                    // time is the truncated left edge plus i hop intervals.
                    for (int i = hopCount - 1; i >= 0; i--)
                    {
                        var bin = bins[i];
                        var binTime = HopToTime(i, timeIncrement);
                        // Steps back to the earliest key still at or after this bin's start.
                        while ((index > 0) && (points.Buckets.Keys[index - 1] >= binTime))
                        {
                            index--;
                            bucket = points.Buckets.Values[index];
                            hopTime = points.Buckets.Keys[index];
                        }
                        // No cached bucket starts at or after this bin, so it stays unfilled and
                        // unconnected.
                        if (hopTime < binTime)
                        {
                            continue;
                        }
                        // When the bin to the right took a trace-start bucket and this bin has
                        // moved to a different bucket, that right-hand bin is marked not
                        // participating.
                        if (lastStartPoint > -1 && lastStartPoint != index && (i < (hopCount - 1)))
                        {
                            bins[i + 1].HasNotParticipating = true;
                            lastStartPoint = -1;
                        }
                        // The bin lies before the bucket's covered period (key minus Period). A
                        // trace-start bucket marks the bin not participating; otherwise the bin
                        // takes the bucket's first sample, and a NaN first latency counts as one
                        // lost packet.
                        if (binTime < (hopTime - bucket.Period))
                        {
                            if (index == 0)
                            {
                                break;
                            }
                            if (bucket.IsStartTrace)
                            {
                                bin.HasNotParticipating = true;
                            }
                            else
                            {
                                bin.AverageLatency = bucket.FirstLatency;
                                bin.Jitter = bucket.Jitter;
                                bin.LatencyCount = 1;
                                bin.LostPacketCount = (short)((bucket.FirstLatency.IsNaN()) ? 1 : 0);
                                bin.HasNotParticipating = bucket.FirstIsNotParticipating;
                            }
                            lastStartPoint = -1;
                        }
                        else
                        {
                            bin.AverageLatency = bucket.AverageLatency;
                            bin.Jitter = bucket.Jitter;
                            bin.LatencyCount = bucket.LatencyCount;
                            bin.LostPacketCount = bucket.LostPacketCount;
                            bin.HasNotParticipating = bucket.HasNotParticipating;
                            lastStartPoint = bucket.IsStartTrace ? index : -1;
                        }
                        bin.Jitter = bucket.Jitter;
                        bin.BucketNumber = i;
                        bin.IsConnected = true;
                        // lastMax starts at 0, and NaN never compares greater, so NaN or negative
                        // latencies never raise it.
                        if (bin.AverageLatency > lastMax)
                        {
                            lastMax = bin.AverageLatency;
                        }
                    }
                    for (int i = 0; i < bins.Length; i++)
                    {
                        var bin = bins[i];
                        if (!bin.IsConnected)
                        {
                            continue;
                        }
                        // A connector is the lower of the neighbouring values that sit below this
                        // bin and are non-negative; a NaN connector counts as unset. Only the
                        // right neighbour's jitter also needs that neighbour to be a trace start.
                        var nextBin = ((i + 1) < bins.Length) ? bins[i + 1] : null;
                        var lastBin = (i > 0) ? bins[i - 1] : null;
                        if (lastBin != null)
                        {
                            if ((bin.AverageLatency > lastBin.AverageLatency) && (lastBin.AverageLatency >= 0))
                            {
                                bin.AverageLatencyConnector = lastBin.AverageLatency;
                            }
                            if ((bin.Jitter > lastBin.Jitter) && (lastBin.Jitter >= 0))
                            {
                                bin.JitterConnector = lastBin.Jitter;
                            }
                        }
                        if (nextBin != null)
                        {
                            if ((bin.AverageLatency > nextBin.AverageLatency) && (nextBin.AverageLatency >= 0) && (float.IsNaN(bin.AverageLatencyConnector) || (nextBin.AverageLatency < bin.AverageLatencyConnector)))
                            {
                                bin.AverageLatencyConnector = nextBin.AverageLatency;
                            }
                            if ((bin.Jitter > nextBin.Jitter) && (nextBin.Jitter >= 0) && (float.IsNaN(bin.JitterConnector) || (nextBin.Jitter < bin.JitterConnector)) && nextBin.IsStartTrace)
                            {
                                bin.JitterConnector = nextBin.Jitter;
                            }
                        }
                    }
                    // Rounds the peak up to a step that depends on its size. For example 0.123
                    // gives 0.13, 2.34 gives 2.4, 7.2 gives 8, and 37 gives 50 (tens, plus 10
                    // headroom).
                    if (lastMax < .2)
                    {
                        double hundos = Math.Ceiling(lastMax*100);
                        lastMax = (float) hundos/100f;
                    }
                    else if (lastMax < 4)
                    {
                        double tens = Math.Ceiling(lastMax*10);
                        lastMax = (float) tens/10f;
                    }
                    else if (lastMax < 10)
                    {
                        double morethan4 = Math.Ceiling(lastMax);
                        lastMax = (float) morethan4;
                    }
                    else 
                    {
                        double sixteen = Math.Ceiling(lastMax/10);
                        lastMax = (float) sixteen*10 + 10;
                    }
                    // The scale grows at once but shrinks only when it would drop by more than
                    // 15%. Example: from 50, a new peak of 45 (10%) keeps 50, while 40 (20%)
                    // lowers it. A zero peak is ignored by the setter.
                    if (lastMax > MaxLatency)
                    {
                        MaxLatency = lastMax;
                    }
                    else if (((MaxLatency - lastMax)/MaxLatency) > .15)
                    {
                        MaxLatency = lastMax;
                    }
                    return bins;
                }
            }
            return new RegistryStream[0];
        }

        /// <summary>
        /// Computes the latency axis labels for a column height. The result is reused while the
        /// height and the effective max latency are unchanged.
        /// </summary>
        public TextFile GetLatencyScale(DisplaySettings settings, double columnHeight)
        {
            float c = GetEffectiveMaxLatency();
            if (lastColumnHeight == columnHeight && lastMaxLatency == c)
            {
                return currentTextFile;
            }
            lastMaxLatency = c;
            lastColumnHeight = columnHeight;
            List<float> localTextHeights = new List<float>();
            // One label per 30 units of height, capped at 10 labels.
            double textCount = columnHeight/30;
            if (textCount > 10)
            {
                textCount = 10;
            }
            double lineDist = c/textCount;
            // Brings the raw step to two significant digits (10..99), then rounds it up to the
            // nearest of 10, 20, 25, 50, 75 or 100. Example: max 50 at height 300 gives a raw step
            // of 5, which becomes 50 at scale 0, so the step is 5.
            int localScalerVal = (int) Math.Round(Math.Log10(lineDist));
            int tempLineVal = (int) Math.Round(lineDist/Math.Pow(10, localScalerVal - 1));
            if (tempLineVal < 10)
            {
                tempLineVal *= 10;
                localScalerVal--;
            }
            if (tempLineVal <= 10) tempLineVal = 10;
            else if (tempLineVal <= 20) tempLineVal = 20;
            else if (tempLineVal <= 25) tempLineVal = 25;
            else if (tempLineVal <= 50) tempLineVal = 50;
            else if (tempLineVal <= 75) tempLineVal = 75;
            else tempLineVal = 100;
            lineDist = Math.Round(tempLineVal/10.0, 2)*Math.Pow(10, localScalerVal);
            textCount = Math.Round(c/lineDist);
            // Height per step. For the example above that is 300/(50/5) = 30, so labels sit at
            // 270, 240 and so on down to 30; heights of 10 or less are dropped.
            var heightScaler = columnHeight/(c/lineDist);
            for (int i = 1; i <= textCount; i++)
            {
                float locHeight = (float) (columnHeight - (i*heightScaler));
                if (locHeight > 10)
                {
                    localTextHeights.Add(locHeight);
                }
            }
            currentTextFile = new TextFile
            {
                LatencyHeights = localTextHeights,
                LatencyIncrement = (float) lineDist
            };
            // For steps below one, decimal places start at minus the scale and grow until the step
            // is a whole number at that precision, up to 10. A step of 0.05 gets at least two
            // decimals.
            if (localScalerVal < 0)
            {
                int localFormatOffset = -localScalerVal;
                while (Math.Round(lineDist*Math.Pow(10, localFormatOffset)) != (lineDist*Math.Pow(10, localFormatOffset)) && localFormatOffset < 10)
                {
                    localFormatOffset++;
                }
                currentTextFile.FormatString = @"{0:f" + localFormatOffset + @"} ms";
            }
            return currentTextFile;
        }

        /// <summary>
        /// Ceiling division for non-negative differences. Example: a difference of 25 with interval
        /// 10 gives (25+9)/10 = 3.
        /// </summary>
        public int TimeToHopRoundUp(long time, long origin, long interval)
        {
            return (int)(((time - origin) + interval - 1) / interval);
        }

        public int TimeToHop(long time, long origin, long interval)
        {
            // C# integer division truncates toward zero, so a time 5 ticks before origin with
            // interval 10 still maps to hop 0.
            return (int) ((time - origin)/interval);
        }

        public int TimeToHopIndex(long time)
        {
            return TimeToHop(time, ViewLeftTime.Ticks, HopInterval);
        }

        public int HopTimeToIndex(DateTime time)
        {
            return this.TimeToHopIndex(time.Ticks);
        }

        public DateTime HopToDateTime(int hop)
        {
            return ViewLeftTime + TimeSpan.FromTicks(hop*HopInterval);
        }

        public long HopToTime(int hop)
        {
            return ViewLeftTime.Ticks + (hop * HopInterval);
        }

        /// <summary>
        /// The interval argument only aligns the origin; the step between hops is still
        /// HopInterval. GetNodeBuckets uses this form for bin times.
        /// </summary>
        public long HopToTime(int hop, long interval)
        {
            return ViewLeftTime.Truncate(interval).Ticks + (hop * HopInterval);
        }

        public void UpdateViewPeriod(DateTime mostRecent)
        {
            // Pins the period at the selected time. Nothing here raises ViewChanged or wakes the
            // loader.
            GraphTemporals.PeriodMode = QueueSerializer.StreamEditor.Fixed;
            GraphTemporals.SelectedViewTime = mostRecent;
        }

        public bool ClearToolbarItems(DateTime newView)
        {
            bool result = false;
            lock (points.Buckets)
            {
                // Drops cached buckets from the newest end while their key is at or after newView.
                // It returns true if any were removed.
                while ((points.Buckets.Count > 0) && (points.Buckets.Keys[points.Buckets.Count - 1] >= newView.Ticks))
                {
                    points.Buckets.RemoveAt(points.Buckets.Count - 1);
                    result = true;
                }
            }
            return result;
        }

        // the comment funcs

        public IComment FetchComments(DateTime time, double minutes, bool reload = true)
        {
            return FetchComments(time, TimeSpan.FromMinutes(minutes), reload);
        }

        public IComment FetchComments(DateTime time, TimeSpan tolerance, bool reload = true)
        {
            IComment desiredComment = null;
            // With reload false, a stale list is used as it is and the flag stays set for a later
            // call.
            if (needToReloadComments)
            {
                if (reload)
                {
                    comments = UpdateTrace.GetComments();
                    needToReloadComments = false;
                }
            }
            foreach (var j in comments)
            {
                // Returns the first comment, in list order, that lies strictly within the
                // tolerance of time on either side; it is not necessarily the nearest. Example:
                // with a 2 min tolerance, a comment 90 s away matches and one exactly 2 min away
                // does not.
                if (((time - j.Date).Duration() - tolerance) < TimeSpan.Zero)
                {
                    desiredComment = j;
                    break;
                }
            }
            return desiredComment;
        }

        public List<IComment> ExportComments(bool reload = true)
        {
            if (needToReloadComments && reload)
            {
                comments = UpdateTrace.GetComments();
                needToReloadComments = false;
            }
            var results = new List<IComment>();
            foreach (var g in comments)
            {
                // Both window bounds are inclusive.
                if (g.Date <= ViewRightTime)
                {
                    if (g.Date >= ViewLeftTime)
                    {
                        results.Add(g);
                    }
                }
            }
            return results;
        }

        public void HideOptions()
        {
            // stop threads nice and easy
            ctSource.Cancel();
            // Cancel comes before Set, so a loader blocked in WaitOne wakes and sees the
            // cancellation.
            bool success = signalLoad.Set();
            // unsubscribe
            var currentStatus = UpdateTrace?.GetStatus() ?? CollectorStatus.Uninitialized;
            // The host-name handler is removed only while the collector is paused or running.
            if (currentStatus == CollectorStatus.Paused || currentStatus == CollectorStatus.Running)
            {
                hostEvents.HostNameChanged -= ShowColumnHeader;
            }
        }

        private void OnViewChanged(NodeDesigner sender, DateTime viewRight, TimeSpan viewPeriod)
        {
            CheckQuotaReadyForSelection();
        }

        /// <summary>
        /// Runs action on the calling thread through a closure and returns its result.
        /// </summary>
        static T RunWithTimeout<T>(Func<T> action, TimeSpan timeout)
        {
            T result = default(T);
            Action run = () => result = action();
            run();
            return result;
        }
        #region Nested Types

        /// <summary>
        /// Snapshot of the view state and the cache bounds, taken by CaptureSettings and used to
        /// decide whether a load is needed.
        /// </summary>
        public sealed class PaneSettings
        {
            private long kiwi;
            private long blueberry;
            private long cherry;
            private long powderBlue;
            private long coral;
            private long mustard;
            private long magenta;
            private int tomato;
            private TimeSpan hPeriod;
            private bool cyan;

            public long OldestContained
            {
                get { return kiwi; }
                set { kiwi = value; }
            }

            public long NewestContained
            {
                get { return blueberry; }
                set { blueberry = value; }
            }

            public long ViewLeftTicks
            {
                get { return cherry; }
                set { cherry = value; }
            }

            public long ViewRightTicks
            {
                get { return powderBlue; }
                set { powderBlue = value; }
            }

            public long TicksPerPoint
            {
                get { return coral; }
                set { coral = value; }
            }

            public long OldestPossibleTicks
            {
                get { return mustard; }
                set { mustard = value; }
            }

            public long MostRecentTicks
            {
                get { return magenta; }
                set { magenta = value; }
            }

            public int PlotPointCount
            {
                get { return tomato; }
                set { tomato = value; }
            }

            public TimeSpan ViewPeriod
            {
                get { return hPeriod; }
                set { hPeriod = value; }
            }

            public bool JitterEnabled
            {
                get { return cyan; }
                set { cyan = value; }
            }

            /// <summary>
            /// Compares every field except ViewPeriod. When the right edge is not MinValue, a
            /// period change still shows here, because ViewLeftTicks is the right edge minus the
            /// period.
            /// </summary>
            public bool IsDifferentFrom(PaneSettings other)
            {
                bool result;
                if ((OldestContained == other.OldestContained) && (NewestContained == other.NewestContained) && (ViewLeftTicks == other.ViewLeftTicks)
                    && (ViewRightTicks == other.ViewRightTicks) && (TicksPerPoint == other.TicksPerPoint) && (OldestPossibleTicks == other.OldestPossibleTicks)
                    && (MostRecentTicks == other.MostRecentTicks) && (PlotPointCount == other.PlotPointCount) && (JitterEnabled == other.JitterEnabled))
                {
                    result = false;
                }
                else
                {
                    result = true;
                }
                return result;
            }
        }

        public delegate void ActivityProvider(int hopNumber, IHost host);

        public delegate void AspectFactory(DateTime mostRecentTime);

        public delegate void ClientManager(NodeDesigner sender, DateTime ViewRightTime, TimeSpan ViewPeriod);
        
        public delegate void ControlContext(int hostID);

        /// <summary>
        /// Signature of MaxLatencyProvider, which gets this instance and returns the latency to
        /// scale by.
        /// </summary>
        public delegate float ImageHelper(NodeDesigner tgViewModel);

        public delegate void ImageService(float maxLatency);

        /// <summary>
        /// Result of GetLatencyScale: label heights measured down from the column top, the value
        /// step between labels, and the format for label text.
        /// </summary>
        public sealed class TextFile
        {
            private List<float> _latencyHeights;
            private float _latencyIncrement;
            private string _formatString;

            public TextFile()
            {
                // Whole milliseconds by default. GetLatencyScale replaces this only for steps
                // below one.
                FormatString = @"{0:f0} ms";
            }

            public List<float> LatencyHeights
            {
                get { return _latencyHeights; }
                set { _latencyHeights = value; }
            }

            public float LatencyIncrement
            {
                get { return _latencyIncrement; }
                set { _latencyIncrement = value; }
            }

            public string FormatString
            {
                get { return _formatString; }
                set { _formatString = value; }
            }
        }

        public delegate void TextFileTree(bool isLoading);
        #endregion
    }
}
