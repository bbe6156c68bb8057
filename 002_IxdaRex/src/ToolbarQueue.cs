/*
 * Binds at most one collector at a time to a trace view and keeps that view in step with it.
 * CreateNewTrace and LoadSession get a collector from dhj and pass it to AttachCollector, which
 * copies its settings, subscribes eight handlers and hands it to TraceGraphViewModel. Those
 * handlers forward trace hops, host names, alerts, status and settings changes to the view model,
 * the timegraph collection (TgvmCollection) and this class's own events. DetachCollector must run
 * before another collector can be attached. While no collector is attached, the configuration ID,
 * trace interval and persistence mode are stored here and applied later.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Settings;
using Seldevel.Common;

namespace IxdaRex
{
    public sealed class ToolbarQueue : ActionSite
    {
        /// <summary>
        /// Read in the constructor for the effective mode passed to TgvmCollection, and in
        /// SaveSessionAsync for the current license handed to SavePP2.
        /// </summary>
        public ILicenseService licenseService;
        public delegate void IsVisibleChangedHandler(bool isVisible);
        public event IsVisibleChangedHandler IsVisibleChanged;
        public event ConditionInvoker HostNameChanged;
        public event ProcessDesigner CollectorStatusChanged;
        public event Action<string> UINotice;
        public event Action<IConfigurationChangedArgs> ConfigurationChanged;
        public event DirectoryTree TraceIntervalChanged;
        public event Action CollectorAttached;

        public ToolbarQueue(IPingServer pingServer, ILicenseService licenseService, DisplaySettings displaySettings,
            GeneralSettings generalSettings, TextFileType colDefs, QueueSite uiThreadRunner)
            : base(pingServer, displaySettings, generalSettings)
        {
            UIThreadRunner = uiThreadRunner;
            dhj = pingServer;
            this.licenseService = licenseService;
            // ColDefs holds the result of dyl() on the argument, while DefaultColDefs keeps the
            // argument itself.
            ColDefs = colDefs.dyl();
            DefaultColDefs = colDefs;
            TraceGraphViewModel = new ActivatorProvider(this, colDefs);
            // The view model pulls the target host and timegraph membership back through these
            // private callbacks, so it depends on this instance's collector state.
            TraceGraphViewModel.GetTargetHost = GetTargetHost;
            TraceGraphViewModel.HostHasTimegraph = HostHasTimegraph;
            TraceGraphViewModel.UpdateFailed += new Action<Exception>(OnTraceGraphViewModelError);
            TgvmCollection = new PluginStack(dhj, this, false, this.licenseService.GetCurrent().EffectiveMode);
            TgvmCollection.UserError += new TemplateDesigner(OnTgvmCollectionError);
            TgvmCollection.TimeGraphChanged += new Action<AspectHelper>(OnTgvmCollectionChanged);
            // The tribe callback drops its name argument and returns the hop index for the host
            // alone.
            TgvmCollection.GetTribe = new PluginStack.TribeProvider(GetHostGraphIndex);
            dhi.FocusChanged += new Action(OnDisplaySettingsChanged);
            // Defaults from dhj cover the time before a collector is attached; AttachCollector
            // replaces both with the collector's own values.
            configurationId = dhj.GetDefaultConfigID();
            traceInterval = dhj.GetDefaultTraceInterval();
        }

        public override PluginStack TgvmCollection { get; protected set; }
        public QueueSite UIThreadRunner { get; private set; }
        public IHost TargetHost => collector?.TargetHost;
        public IPAddress TargetIP => collector?.TargetHost.IPAddress;
        public string OriginalTarget => collector?.OriginalTarget;
        public event Action<SessionPersistenceMode> SessionPersistenceModeChanged;

        private bool isVisible = true;
        /// <summary>
        /// AutoScroll as it was when the view was last hidden, restored on re-show.
        /// </summary>
        private bool savedRebuildControl;
        public bool IsVisible
        {
            get { return isVisible; }
            set
            {
                // Setting the same value does nothing and raises no event.
                if (isVisible == value) { return; }
                isVisible = value;
                if (isVisible)
                {
                    // Only a saved true is restored; if AutoScroll was off when hidden, any later
                    // change to it is left alone.
                    if (savedRebuildControl)
                        dhi.AutoScroll = true;
                }
                else
                {
                    savedRebuildControl = dhi.AutoScroll;
                }
                IsVisibleChanged?.Invoke(isVisible);
            }
        }
        public CollectorStatus Status => collector?.GetStatus() ?? CollectorStatus.Uninitialized;
        public string GetConfigurationName() => collector?.GetConfigurationName();
        /// <summary>
        /// DetachCollector assigns MenuItemResolver.managerMap, so this reads false after a detach
        /// and true once a different collector is stored.
        /// </summary>
        public bool HasCollector => collector != MenuItemResolver.managerMap;
        public bool IsRunning => collector?.GetStatus() == CollectorStatus.Running;
        public bool IsNotRunning => !IsRunning;
        public bool IsIPv6 => TargetIP?.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6;

        private string configurationId;
        public override void RebuildControl(string configurationId)
        {
            // The value is stored even with no collector attached, but AttachCollector overwrites
            // it with the collector's configuration ID.
            this.configurationId = configurationId;
            if (HasCollector) collector.SetConfiguration(configurationId);
        }

        private TimeSpan traceInterval;
        public override TimeSpan CopyResource() { return traceInterval; }
        public override void EnableFunction(TimeSpan interval)
        {
            traceInterval = interval;
            if (HasCollector) collector.SetTraceInterval(interval);
        }

        /// <summary>
        /// Holds a mode requested while no collector is attached; AttachCollector applies it and
        /// then clears it.
        /// </summary>
        private SessionPersistenceMode? pendingPersistenceMode;
        public void SetSessionPersistenceMode(SessionPersistenceMode mode)
        {
            if (HasCollector) {
                collector.SetPersistenceMode(mode); }
            else { pendingPersistenceMode = mode; }
        }

        public string CollectorId => collector?.CollectorId;
        public ICollector Collector => collector;
        /// <summary>
        /// Falls back to the buffered mode when no collector answers, so a caller sees the value it
        /// set before attaching.
        /// </summary>
        public SessionPersistenceMode? SessionPersistenceMode => collector?.GetPersistenceMode() ?? pendingPersistenceMode;
        private ICollector collector;
        public override string IncreaseConfig() { return configurationId; }
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        private ActivatorProvider traceGraphViewModel;

        public ActivatorProvider TraceGraphViewModel
        {
            get { return traceGraphViewModel; }
            private set { traceGraphViewModel = value; }
        }
        public string SessionID => collector?.SessionID;

        public bool HasBeenPersisted()
        {
            return collector.HasBeenPersisted();
        }

        private int GetHostGraphIndex(IHost host, string name)
        {
            return GetHostGraphIndex(host);
        }

        private void OnTgvmCollectionChanged(AspectHelper args)
        {
            // When the collection ends up empty, a Fixed range switches to Live and a Custom range
            // turns AutoScroll back on, so the view goes back to following new data.
            TraceGraphViewModel.RefreshTimegraphs();
            if (!TgvmCollection.HasViewModels)
            {
                if (dhi.Mode == AddinFactory.RangeMode.Fixed)
                {
                    dhi.Mode = AddinFactory.RangeMode.Live;
                }
                else if (dhi.Mode == AddinFactory.RangeMode.Custom)
                {
                    dhi.AutoScroll = true;
                }
            }
        }

        private void OnDisplaySettingsChanged()
        {
            // && binds tighter than ||, so AllData and Fixed always refresh, while Custom or Live
            // refresh only unless AutoScroll is on and the collector is running. For example, Live
            // with AutoScroll on while running skips the update, and the same mode with AutoScroll
            // off queues one.
            if (dhi.Mode == AddinFactory.RangeMode.AllData
                || dhi.Mode == AddinFactory.RangeMode.Fixed
                || (dhi.Mode == AddinFactory.RangeMode.Custom
                    || dhi.Mode == AddinFactory.RangeMode.Live)
                   && !(dhi.AutoScroll && IsRunning))
            {
                TraceGraphViewModel.QueueFullUpdate(dhi.FocusEnd);
            }
        }

        protected void OnHostNameChanged(IHostNameResolutionArgs args)
        {
            TraceGraphViewModel.SetHostText(args.HostID, args.AliasName, args.HostName);

            HostNameChanged?.Invoke(args);

            // Only the target host's names are copied onto TargetHost before TargetHostChanged is
            // raised; other hosts only get the text update and HostNameChanged.
            if (args.HostID == TargetHost?.HostID)
            {
                TargetHost.AliasName = args.AliasName;
                TargetHost.HostName = args.HostName;
                TargetHostChanged?.Invoke(TargetHost);
            }
        }

        public event Action<IHost> TargetHostChanged;
        protected void OnTraceHopEvent(ITraceEventArgs args)
        {
            // The event goes to the collection first, with the current visibility, whatever the
            // outcome of the sample-time step below.
            TgvmCollection.AddTraceEvent(args, IsVisible);

            if (Activator.IncreaseConfig(dhi.LatestSampleTime, args.TraceDate))
            {
                try
                {
                    // The sample-time write is sent to the UI thread with a 500 ms limit. A
                    // cancelled or timed-out write is dropped so the collector's event thread
                    // keeps going; the view model update below still runs.
                    UIThreadRunner.Invoke(() => { dhi.LatestSampleTime = args.TraceDate; }, TimeSpan.FromMilliseconds(500));
                }
                catch (OperationCanceledException) { }
                catch (TimeoutException) { }
            }

            if (dhi.IsFollowingLatest)
            {
                TraceGraphViewModel.QueueHostUpdate(args.HostID, args.TraceDate, args.RouteHosts);
            }
        }

        public int GetHostGraphIndex(IHost host)
        {
            return TraceGraphViewModel.GetHop(host);
        }

        public bool IsTargetHost(IHost host)
        {
            return TargetHost?.HostID == host.HostID;
        }

        private bool IsOwnCollector(string collectorId)
        {
            // Same check OnStatusChanged uses to match an event's collector ID against
            // CollectorId.
            return RegistrySerializer.IncreaseConfig(collectorId, CollectorId);
        }

        public void CreateTargetHostTimegraph()
        {
            // Used only for its side effect: the view model is fetched or created for the target
            // host, and the returned reference is not kept.
            AddinConverter timegraph = TgvmCollection.GetOrCreateViewModel(TargetHost, CollectorId);
        }

        public void AttachCollector(ICollector newCollector)
        {
            // A null collector is ignored silently, but a second attach without DetachCollector
            // throws.
            if (newCollector == null) { return; }

            if (collector != null) { throw new Exception(BuilderResolver.IncreaseConfig(117438)); }

            collector = newCollector;

            configurationId = collector.GetConfigurationID();
            traceInterval = collector.GetTraceInterval();
            // Collectors that need all data aggregated start with a five-minute Custom range with
            // AutoScroll on.
            if (collector.RequiresEntireDataAggregation())
            {
                dhi.Mode = AddinFactory.RangeMode.Custom;
                dhi.CustomPeriod = TimeSpan.FromMinutes(5);
                dhi.AutoScroll = true;
            }

            if (pendingPersistenceMode.HasValue)
            {
                collector.SetPersistenceMode(pendingPersistenceMode.Value);
                pendingPersistenceMode = null;
            }

            // The sample-time bounds start from the collector's existing data range, which matters
            // for a loaded session.
            IDateTimeRange range = newCollector.GetDataTemporals();
            dhi.FirstSampleTime = range.Start;
            dhi.LatestSampleTime = range.End;

            // These eight subscriptions match the eight removals in DetachCollector; a handler
            // added here without a matching removal there would stay attached to the old
            // collector.
            collector.TraceHopEvent += OnTraceHopEvent;
            collector.HostHasAlertChanged += OnHostHasAlertChanged;
            collector.HostNameChanged += OnHostNameChanged;
            collector.StatusChanged += OnStatusChanged;
            collector.UINotice += OnUINotice;
            collector.PersistenceModeChanged += OnPersistenceModeChanged;
            collector.ConfigurationChanged += OnConfigurationChanged;
            collector.TraceIntervalChanged += OnTraceIntervalChanged;

            // Listeners get the attached collector's mode here, then the view model is given the
            // collector, and CollectorAttached is raised last.
            SessionPersistenceModeChanged?.Invoke(newCollector.GetPersistenceMode());

            TraceGraphViewModel.SetCollector(collector);
            CollectorAttached?.Invoke();
        }

        private void OnHostHasAlertChanged(IHostHasAlertChangedArgs args)
        {
            TraceGraphViewModel.SetHostOption(args.HostID, args.HasAlert);
        }

        private void OnConfigurationChanged(IConfigurationChangedArgs args)
        {
            // Keeps the cached ID that IncreaseConfig returns in step with changes made on the
            // collector side.
            configurationId = args.ConfigurationID;
            ConfigurationChanged?.Invoke(args);
        }

        private void OnTraceIntervalChanged(ITraceIntervalChangedArgs args)
        {
            traceInterval = args.Interval;
            TraceIntervalChanged?.Invoke(args);
        }

        private void OnPersistenceModeChanged(ISessionPersistenceModeChangedEventArgs args)
        {
            SessionPersistenceModeChanged?.Invoke(args.NewMode);
        }

        private void OnUINotice(string notice)
        {
            UINotice?.Invoke(notice);
        }

        private void OnStatusChanged(ICollectorStatusEventArgs args)
        {
            // Events are acted on only when RegistrySerializer.IncreaseConfig over the event's
            // collector ID and CollectorId returns true; entering Paused or Running also runs
            // RefreshTgvmCollection before listeners are told.
            if (RegistrySerializer.IncreaseConfig(args.CollectorID, CollectorId))
            {
                if (args.NewStatus == CollectorStatus.Paused || args.NewStatus == CollectorStatus.Running) { RefreshTgvmCollection(); }
                CollectorStatusChanged?.Invoke(args);
            }
        }

        public void CreateNewTrace(string target, IPAddress ipAddress, string hostName, string configurationId, TimeSpan interval, bool startImmediately)
        {
            // If dhj returns no collector for the new ID, nothing is attached and no error is
            // raised.
            string collectorId = dhj.CreateNewTrace(target, ipAddress, hostName, configurationId, interval, null, startImmediately);
            ICollector newCollector = dhj.GetCollectorByID(collectorId);
            if (newCollector != null) { AttachCollector(newCollector); }
        }

        public async Task SaveSessionAsync(System.IO.Stream stream, string fileName, PcitureResolver partitionSettings,
            string notes, string timeSyncServer, int ntpPollInterval = -1)
        {
            // The whole session is built as one byte array with the current license and then
            // written to the caller's stream, which is left open.
            byte[] bytes = await dhj.SavePP2(CollectorId, fileName, partitionSettings, notes,
                timeSyncServer, ntpPollInterval, licenseService.GetCurrent());
            stream.Write(bytes, 0, bytes.Length);
        }

        public void ExportCsv(System.IO.Stream stream, bool includeHeaders, string separator, long start, long end)
        {
            // Disposing a StreamWriter built with this constructor also closes the underlying
            // stream, so the caller's stream is closed when this method returns.
            System.IO.StreamWriter sw = new System.IO.StreamWriter(stream, System.Text.Encoding.UTF8);
            try
            {
                // start and end are passed through unchanged as longs, unlike the DateTime bounds
                // used by GetTraceStats.
                string csv = collector.GetCsvString(includeHeaders, separator, start, end);
                sw.Write(csv);
            }
            finally
            {
                ((IDisposable)sw).Dispose();
            }
        }

        public AddinConverter CreateTimegraph(IHost host)
        {
            return TgvmCollection.GetOrCreateViewModel(host, CollectorId);
        }

        public float GetTargetHostAverageLatency(out TimeSpan period)
        {
            // The out period is the custom display period, and the latency is averaged over the
            // custom start and end from the same display settings.
            period = dhi.CustomPeriod;
            return collector.GetTargetHostAverageLatency(dhi.CustomStart, dhi.CustomEnd);
        }

        public IRouteHostStats GetTraceStats(int[] hostIds, DateTime start, DateTime end)
        {
            // A null hostIds asks for stats on every host; otherwise only the listed host IDs are
            // included.
            IRouteHostStats stats = hostIds == null
                ? collector.GetTraceStats(start, end, ColDefs.StatDefs.dyn())
                : collector.GetTraceStatsByHostIDs(hostIds, start, end, ColDefs.StatDefs.dyn());
            // The stat definitions are put on the returned stats, since the collector was only
            // given the result of dyn().
            if (stats != null) { stats.SetStatDefs(ColDefs.StatDefs); }
            return stats;
        }

        public void Start()
        {
            collector.Start();
        }

        public void Pause()
        {
            if (HasCollector)
            {
                // Only a running collector is paused; in any other status the call does nothing,
                // and the status returned by Pause is not used.
                if (collector.GetStatus() == CollectorStatus.Running)
                {
                    CollectorStatus status = collector.Pause();
                }
            }
        }

        private void RefreshTgvmCollection()
        {
            TgvmCollection.CloseTextFiles();
        }

        public IHost GetHost(int hostId)
        {
            // The two checks throw different messages: one for no collector attached and one for a
            // collector whose ID is blank.
            if (!HasCollector) { throw new Exception(BuilderResolver.IncreaseConfig(117519)); }
            if (string.IsNullOrWhiteSpace(CollectorId)) { throw new Exception(BuilderResolver.IncreaseConfig(117588)); }

            return collector.GetHost(hostId);
        }

        public void DetachCollector(bool close)
        {
            // The view model is stopped and every timegraph cleared even when no collector is
            // attached.
            TraceGraphViewModel.Stop();
            TgvmCollection.ClearAll();

            if (HasCollector)
            {
                // Handlers are removed from the instance dhj returns for CollectorId, not from the
                // field; if dhj returns none, the field is still reset below.
                ICollector oldCollector = dhj.GetCollectorByID(CollectorId);
                if (oldCollector != null)
                {
                    oldCollector.TraceHopEvent -= OnTraceHopEvent;
                    oldCollector.HostHasAlertChanged -= OnHostHasAlertChanged;
                    oldCollector.HostNameChanged -= OnHostNameChanged;
                    oldCollector.StatusChanged -= OnStatusChanged;
                    oldCollector.UINotice -= OnUINotice;
                    oldCollector.PersistenceModeChanged -= OnPersistenceModeChanged;
                    oldCollector.ConfigurationChanged -= OnConfigurationChanged;
                    oldCollector.TraceIntervalChanged -= OnTraceIntervalChanged;

                    // Only when close is true is the old collector closed; otherwise it keeps
                    // running in dhj with this class's handlers removed.
                    if (close)
                    {
                        CollectorStatus status = oldCollector.Close();
                    }
                }
            }
            collector = MenuItemResolver.managerMap;
        }

        public override void Dispose()
        {
            // The base class is disposed first, then the view model is shut down and the
            // collection reset.
            base.Dispose();

            TraceGraphViewModel.Shutdown();
            TgvmCollection.UserError -= new TemplateDesigner(DeployCommand);
            TgvmCollection.Reset();
        }

        public IDateTimeRange GetDataTemporals()
        {
            if (!HasCollector) { throw new Exception(BuilderResolver.IncreaseConfig(117635)); }
            return collector.GetDataTemporals();
        }

        public void LoadSession(string path)
        {
            // As with CreateNewTrace, a session whose collector cannot be found is ignored, and
            // one already attached makes AttachCollector throw.
            string collectorId = dhj.LoadSession(path);
            ICollector loadedCollector = dhj.GetCollectorByID(collectorId);
            if (loadedCollector != null)
            {
                AttachCollector(loadedCollector);
            }
        }

        public void ReResolveDnsName(int hostId)
        {
            collector.ReResolveDnsName(hostId);
        }

        public void RenameHost(IHost host, string name)
        {
            collector.RenameHost(host.HostID, name);
        }
        private IHost GetTargetHost()
        {
            // Passed to TraceGraphViewModel in the constructor as its target-host callback.
            return collector.TargetHost;
        }

        private bool HostHasTimegraph(IHost host)
        {
            return TgvmCollection.ContainsHost(host);
        }
        private void OnTraceGraphViewModelError(Exception error)
        {
            // Errors from the view model and from the collection both go to the same base
            // DeployCommand.
            base.DeployCommand(error);
        }

        private void OnTgvmCollectionError(Exception error)
        {
            base.DeployCommand(error);
        }
    }
}
