/*
 * Runs one trace collector as a remotable service. It owns a session, its hosts and the in-memory
 * samples, and wires a CommandService that produces traces into those same collections. Events
 * from the route builder, the engine and the hosts are forwarded to subscribers with the collector
 * id stamped on. The lifecycle goes from Uninitialized to Paused, either by setting a target or by
 * loading a session, then between Running and Paused, and ends at Closed, where the collector
 * disposes itself. Statistics, chart buckets and CSV export are built from raw samples, or from
 * pre-aggregated buckets once IncreaseConfig(ProgressInfo) has recorded their size and range in
 * aggregationRequirements.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.PacketGenerator;
using Seldevel.Persistence;
using Seldevel.Settings;
using Seldevel.Settings.Server;

using Remoting;

namespace IxdaRex
{
    [HasSurrogateType(typeof(Seldevel.Controller.CollectorProxy))]
    public sealed partial class ToolboxStream : Remoting.RemotableService, Seldevel.Controller.ICollector
    {
        
        #region Private fields
        /// <summary>
        /// Looked up for configurations (eae), progress objects (ead), server settings (dai) and
        /// stat selectors; it is the constructor's first argument.
        /// </summary>
        private TemplateTable controller;

        /// <summary>
        /// Receives trace requests from Start and UpdateEngineIfRunning, and is called with
        /// CollectorId on construction, pause and close.
        /// </summary>
        private SymbolSettings engine;

        /// <summary>
        /// The initializer gives every new collector a session with a fresh SessionID, so SessionID
        /// is usable before any load; the constructor may overwrite the id, and
        /// RebuildControl(SolutionList) replaces the whole session.
        /// </summary>
        private SolutionList session = new CommandAttribute(null, null, null, 0, null) { SessionID = Guid.NewGuid() };

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ConnectionList entities = new ConnectionList();

        /// <summary>
        /// Per-host event channels, created lazily by GetHostEvents; trace hops and host-name
        /// changes for a host are forwarded to its entry, and Dispose disposes them all.
        /// </summary>
        private Dictionary<int, HostEvents> hostEvents;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private global::Seldevel.Model.Hosts hosts = new global::Seldevel.Model.Hosts();

        /// <summary>
        /// Filled by SetConfiguration through CopyFrom; the CommandService reads it through the
        /// GetSettings delegate, so it sees later changes to this same instance.
        /// </summary>
        private readonly Seldevel.Controller.CollectorSettings settings = new CollectorSettings();

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CommandService routeBuilder;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime stoppedAt;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool requiresImportToStart;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private TextFileSettings aggregateRequests;

        /// <summary>
        /// Its token is handed to the CommandService at construction and cancelled in Close.
        /// </summary>
        private CancellationTokenSource cancellation = new CancellationTokenSource();

        private DomainScope dataAggregationPlugin;

        /// <summary>
        /// Records the bucket size and the time span covered by stored aggregates; IsEmpty makes
        /// GetDataPointBuckets and GetTraceStatsByHostIDs fall back to raw samples. Writes take a
        /// lock on this object.
        /// </summary>
        private readonly ProjectAttribute aggregationRequirements = new ProjectAttribute();

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool entireDataAggregationRequired;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string collectorId = string.Empty;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string configurationId;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime firstStartedAt;

        private OutlineService hostHasAlertChanged;

        private StubResolver traceHopEvent;

        private DeviceResolver persistenceModeChanged;

        private MenuItemToken traceCompleted;

        private ProcessDesigner statusChanged;

        private BuilderEventArgs commentsChanged;

        private ConditionInvoker hostNameChanged;

        private Action<ToolboxStream, EditorScope> hostCreated;

        private ComponentToken nextTraceStarted;

        private TemplateDesigner engineException;

        private NodeSettings configurationChanged;

        private DirectoryTree traceIntervalChanged;

        private Action<string> uiNotice;

        /// <summary>
        /// Stored buckets serve a chart only when the point width times this factor is at least the
        /// bucket size. With 5-minute buckets, 2-minute points give 4 &lt; 5 and use raw samples,
        /// while 3-minute points give 6 ≥ 5 and use buckets.
        /// </summary>
        private static double bucketThresholdFactor = 2;

        private List<DeploymentCollection> routeDefinitions = new List<DeploymentCollection>();

        /// <summary>
        /// Last alert flag per host id; a host with no entry reads as having no alert.
        /// </summary>
        private Dictionary<int, bool> hostAlerts = new Dictionary<int, bool>();
        #endregion

        #region Public fields
        /// <summary>
        /// Log of requested load ranges, kept under a lock on the list itself; each new request
        /// drops entries whose LoadedTo is earlier than its start.
        /// </summary>
        public List<ToolboxStream.ComponentEventArgs> btu = new List<ToolboxStream.ComponentEventArgs>();
        #endregion
        
        #region Constructors and destructors
        /// <summary>
        /// The optional d must be parseable by Guid.Parse, which throws otherwise, and then
        /// replaces the generated session id.
        /// </summary>
        public ToolboxStream(TemplateTable a, SymbolSettings b, IServerTransport c, string d = null): base(c, BuilderResolver.IncreaseConfig(86680), false)
        {
            if (d != null)
                session.SessionID = Guid.Parse(d);
            controller = a;
            // CollectorId must be set before the CommandService and the engine registration below,
            // because both take it as their key.
            CollectorId = ContractID;
            // The CommandService shares Entities and Hosts with this collector, so the samples it
            // produces land in the collections that stats and export read; the settings delegate
            // and cancellation token tie it to this collector's state.
            RouteBuilder = new CommandService(Entities, Hosts, b, CollectorId, a.DefaultTraceInterval, new Func<CollectorSettings>(GetSettings), cancellation.Token);
            // Route-builder callbacks feed the sample pipeline, error reporting, next-trace and
            // hop notifications; each handler adds the collector id before re-raising.
            RouteBuilder.TraceCompleted += new EventHandler<ActivityTree>(OnSampleAdded);
            RouteBuilder.TraceError += new Action<Exception>(OnRouteBuilderException);
            RouteBuilder.TraceStarted += new ComponentToken(OnNextTraceStarted);
            RouteBuilder.HopSampleReady += new StubResolver(OnTraceHop);
            Hosts.HostNameChanged += new ConditionInvoker(OnHostNameChanged);
            Hosts.HostCreated += new Action<EditorScope>(OnHostCreated);
            engine = b;
            // Registers this collector with the engine under CollectorId; packet responses come
            // back through OnPacketResponse, which hands them to RouteBuilder, and engine errors
            // come back through OnEngineContextException.
            b.IncreaseConfig(CollectorId, new XmlFileInfo()
            {
                PacketResponseCallback = new Action<PacketInformation>(OnPacketResponse),
                EngineContextExceptionCallback = new Action<Exception>(OnEngineContextException)
            });
            hostEvents = new Dictionary<int, HostEvents>();
        }
        #endregion

        #region Public events
        /// <summary>
        /// Lock-free accessor: the current delegate is read, combined with the handler and swapped
        /// in with CompareExchange; if another thread changed the field in between, the returned
        /// value differs and the loop retries with it. Every event below uses the same loop. Raised
        /// by IncreaseConfig(int, bool) when a host's alert flag changes.
        /// </summary>
        public event OutlineService HostHasAlertChanged
        {
            add
            {
                OutlineService outlineService = hostHasAlertChanged;
                OutlineService outlineService2;
                do
                {
                    outlineService2 = outlineService;
                    outlineService = System.Threading.Interlocked.CompareExchange<OutlineService>(ref hostHasAlertChanged, (OutlineService)Delegate.Combine(outlineService2, value), outlineService);
                }
                while (outlineService != outlineService2);
            }
            remove
            {
                OutlineService outlineService = hostHasAlertChanged;
                OutlineService outlineService2;
                do
                {
                    outlineService2 = outlineService;
                    outlineService = System.Threading.Interlocked.CompareExchange<OutlineService>(ref hostHasAlertChanged, (OutlineService)Delegate.Remove(outlineService2, value), outlineService);
                }
                while (outlineService != outlineService2);
            }
        }

        /// <summary>
        /// Raised by OnTraceHop for each hop sample, after the per-host channel of that host.
        /// </summary>
        public event StubResolver TraceHopEvent
        {
            add
            {
                StubResolver stubResolver = traceHopEvent;
                StubResolver stubResolver2;
                do
                {
                    stubResolver2 = stubResolver;
                    stubResolver = System.Threading.Interlocked.CompareExchange<StubResolver>(ref traceHopEvent, (StubResolver)Delegate.Combine(stubResolver2, value), stubResolver);
                }
                while (stubResolver != stubResolver2);
            }
            remove
            {
                StubResolver stubResolver = traceHopEvent;
                StubResolver stubResolver2;
                do
                {
                    stubResolver2 = stubResolver;
                    stubResolver = System.Threading.Interlocked.CompareExchange<StubResolver>(ref traceHopEvent, (StubResolver)Delegate.Remove(stubResolver2, value), stubResolver);
                }
                while (stubResolver != stubResolver2);
            }
        }

        /// <summary>
        /// Raised by SetPersistenceMode with the old and new mode, but not when the mode is
        /// unchanged.
        /// </summary>
        public event DeviceResolver PersistenceModeChanged
        {
            add
            {
                DeviceResolver deviceResolver = persistenceModeChanged;
                DeviceResolver deviceResolver2;
                do
                {
                    deviceResolver2 = deviceResolver;
                    deviceResolver = System.Threading.Interlocked.CompareExchange<DeviceResolver>(ref persistenceModeChanged, (DeviceResolver)Delegate.Combine(deviceResolver2, value), deviceResolver);
                }
                while (deviceResolver != deviceResolver2);
            }
            remove
            {
                DeviceResolver deviceResolver = persistenceModeChanged;
                DeviceResolver deviceResolver2;
                do
                {
                    deviceResolver2 = deviceResolver;
                    deviceResolver = System.Threading.Interlocked.CompareExchange<DeviceResolver>(ref persistenceModeChanged, (DeviceResolver)Delegate.Remove(deviceResolver2, value), deviceResolver);
                }
                while (deviceResolver != deviceResolver2);
            }
        }

        /// <summary>
        /// Raised by OnTraceHop when the hop event reports TraceComplete.
        /// </summary>
        public event MenuItemToken TraceCompleted
        {
            add
            {
                MenuItemToken menuItemToken = traceCompleted;
                MenuItemToken menuItemToken2;
                do
                {
                    menuItemToken2 = menuItemToken;
                    menuItemToken = System.Threading.Interlocked.CompareExchange<MenuItemToken>(ref traceCompleted, (MenuItemToken)Delegate.Combine(menuItemToken2, value), menuItemToken);
                }
                while (menuItemToken != menuItemToken2);
            }
            remove
            {
                MenuItemToken menuItemToken = traceCompleted;
                MenuItemToken menuItemToken2;
                do
                {
                    menuItemToken2 = menuItemToken;
                    menuItemToken = System.Threading.Interlocked.CompareExchange<MenuItemToken>(ref traceCompleted, (MenuItemToken)Delegate.Remove(menuItemToken2, value), menuItemToken);
                }
                while (menuItemToken != menuItemToken2);
            }
        }

        /// <summary>
        /// Raised through RaiseStatusChanged by Start, Pause and Close, carrying the status after
        /// the change.
        /// </summary>
        public event ProcessDesigner StatusChanged
        {
            add
            {
                ProcessDesigner processDesigner = statusChanged;
                ProcessDesigner processDesigner2;
                do
                {
                    processDesigner2 = processDesigner;
                    processDesigner = System.Threading.Interlocked.CompareExchange<ProcessDesigner>(ref statusChanged, (ProcessDesigner)Delegate.Combine(processDesigner2, value), processDesigner);
                }
                while (processDesigner != processDesigner2);
            }
            remove
            {
                ProcessDesigner processDesigner = statusChanged;
                ProcessDesigner processDesigner2;
                do
                {
                    processDesigner2 = processDesigner;
                    processDesigner = System.Threading.Interlocked.CompareExchange<ProcessDesigner>(ref statusChanged, (ProcessDesigner)Delegate.Remove(processDesigner2, value), processDesigner);
                }
                while (processDesigner != processDesigner2);
            }
        }

        /// <summary>
        /// Raised by UpdateComment after each create, update or delete.
        /// </summary>
        public event BuilderEventArgs CommentsChanged
        {
            add
            {
                BuilderEventArgs builderEventArgs = commentsChanged;
                BuilderEventArgs builderEventArgs2;
                do
                {
                    builderEventArgs2 = builderEventArgs;
                    builderEventArgs = System.Threading.Interlocked.CompareExchange<BuilderEventArgs>(ref commentsChanged, (BuilderEventArgs)Delegate.Combine(builderEventArgs2, value), builderEventArgs);
                }
                while (builderEventArgs != builderEventArgs2);
            }
            remove
            {
                BuilderEventArgs builderEventArgs = commentsChanged;
                BuilderEventArgs builderEventArgs2;
                do
                {
                    builderEventArgs2 = builderEventArgs;
                    builderEventArgs = System.Threading.Interlocked.CompareExchange<BuilderEventArgs>(ref commentsChanged, (BuilderEventArgs)Delegate.Remove(builderEventArgs2, value), builderEventArgs);
                }
                while (builderEventArgs != builderEventArgs2);
            }
        }

        /// <summary>
        /// Raised by OnHostNameChanged after the per-host channel has been notified.
        /// </summary>
        public event ConditionInvoker HostNameChanged
        {
            add
            {
                ConditionInvoker conditionInvoker = hostNameChanged;
                ConditionInvoker conditionInvoker2;
                do
                {
                    conditionInvoker2 = conditionInvoker;
                    conditionInvoker = System.Threading.Interlocked.CompareExchange<ConditionInvoker>(ref hostNameChanged, (ConditionInvoker)Delegate.Combine(conditionInvoker2, value), conditionInvoker);
                }
                while (conditionInvoker != conditionInvoker2);
            }
            remove
            {
                ConditionInvoker conditionInvoker = hostNameChanged;
                ConditionInvoker conditionInvoker2;
                do
                {
                    conditionInvoker2 = conditionInvoker;
                    conditionInvoker = System.Threading.Interlocked.CompareExchange<ConditionInvoker>(ref hostNameChanged, (ConditionInvoker)Delegate.Remove(conditionInvoker2, value), conditionInvoker);
                }
                while (conditionInvoker != conditionInvoker2);
            }
        }

        /// <summary>
        /// Raised by OnHostCreated with this collector as the first argument.
        /// </summary>
        public event Action<ToolboxStream, EditorScope> HostCreated
        {
            add
            {
                Action<ToolboxStream, EditorScope> action = hostCreated;
                Action<ToolboxStream, EditorScope> action2;
                do
                {
                    action2 = action;
                    action = System.Threading.Interlocked.CompareExchange<Action<ToolboxStream, EditorScope>>(ref hostCreated, (Action<ToolboxStream, EditorScope>)Delegate.Combine(action2, value), action);
                }
                while (action != action2);
            }
            remove
            {
                Action<ToolboxStream, EditorScope> action = hostCreated;
                Action<ToolboxStream, EditorScope> action2;
                do
                {
                    action2 = action;
                    action = System.Threading.Interlocked.CompareExchange<Action<ToolboxStream, EditorScope>>(ref hostCreated, (Action<ToolboxStream, EditorScope>)Delegate.Remove(action2, value), action);
                }
                while (action != action2);
            }
        }

        /// <summary>
        /// Raised by OnNextTraceStarted after the collector id is stamped on the arguments.
        /// </summary>
        public event ComponentToken NextTraceStarted
        {
            add
            {
                ComponentToken componentToken = nextTraceStarted;
                ComponentToken componentToken2;
                do
                {
                    componentToken2 = componentToken;
                    componentToken = System.Threading.Interlocked.CompareExchange<ComponentToken>(ref nextTraceStarted, (ComponentToken)Delegate.Combine(componentToken2, value), componentToken);
                }
                while (componentToken != componentToken2);
            }
            remove
            {
                ComponentToken componentToken = nextTraceStarted;
                ComponentToken componentToken2;
                do
                {
                    componentToken2 = componentToken;
                    componentToken = System.Threading.Interlocked.CompareExchange<ComponentToken>(ref nextTraceStarted, (ComponentToken)Delegate.Remove(componentToken2, value), componentToken);
                }
                while (componentToken != componentToken2);
            }
        }

        /// <summary>
        /// Raised by OnRouteBuilderException, and by OnTraceHop when one of its handlers throws.
        /// </summary>
        public event TemplateDesigner EngineException
        {
            add
            {
                TemplateDesigner templateDesigner = engineException;
                TemplateDesigner templateDesigner2;
                do
                {
                    templateDesigner2 = templateDesigner;
                    templateDesigner = System.Threading.Interlocked.CompareExchange<TemplateDesigner>(ref engineException, (TemplateDesigner)Delegate.Combine(templateDesigner2, value), templateDesigner);
                }
                while (templateDesigner != templateDesigner2);
            }
            remove
            {
                TemplateDesigner templateDesigner = engineException;
                TemplateDesigner templateDesigner2;
                do
                {
                    templateDesigner2 = templateDesigner;
                    templateDesigner = System.Threading.Interlocked.CompareExchange<TemplateDesigner>(ref engineException, (TemplateDesigner)Delegate.Remove(templateDesigner2, value), templateDesigner);
                }
                while (templateDesigner != templateDesigner2);
            }
        }

        /// <summary>
        /// Raised by SetConfiguration only when the configuration id actually changes.
        /// </summary>
        public event NodeSettings ConfigurationChanged
        {
            add
            {
                NodeSettings nodeSettings = configurationChanged;
                NodeSettings nodeSettings2;
                do
                {
                    nodeSettings2 = nodeSettings;
                    nodeSettings = System.Threading.Interlocked.CompareExchange<NodeSettings>(ref configurationChanged, (NodeSettings)Delegate.Combine(nodeSettings2, value), nodeSettings);
                }
                while (nodeSettings != nodeSettings2);
            }
            remove
            {
                NodeSettings nodeSettings = configurationChanged;
                NodeSettings nodeSettings2;
                do
                {
                    nodeSettings2 = nodeSettings;
                    nodeSettings = System.Threading.Interlocked.CompareExchange<NodeSettings>(ref configurationChanged, (NodeSettings)Delegate.Remove(nodeSettings2, value), nodeSettings);
                }
                while (nodeSettings != nodeSettings2);
            }
        }

        /// <summary>
        /// Raised by SetTraceInterval only when a non-zero interval differs from the current one.
        /// </summary>
        public event DirectoryTree TraceIntervalChanged
        {
            add
            {
                DirectoryTree directoryTree = traceIntervalChanged;
                DirectoryTree directoryTree2;
                do
                {
                    directoryTree2 = directoryTree;
                    directoryTree = System.Threading.Interlocked.CompareExchange<DirectoryTree>(ref traceIntervalChanged, (DirectoryTree)Delegate.Combine(directoryTree2, value), directoryTree);
                }
                while (directoryTree != directoryTree2);
            }
            remove
            {
                DirectoryTree directoryTree = traceIntervalChanged;
                DirectoryTree directoryTree2;
                do
                {
                    directoryTree2 = directoryTree;
                    directoryTree = System.Threading.Interlocked.CompareExchange<DirectoryTree>(ref traceIntervalChanged, (DirectoryTree)Delegate.Remove(directoryTree2, value), directoryTree);
                }
                while (directoryTree != directoryTree2);
            }
        }

        /// <summary>
        /// Carries text for the user; used by OnEngineContextException, OnPacketResponse,
        /// OnSessionChanged and IncreaseConfig(string).
        /// </summary>
        public event Action<string> UINotice
        {
            add
            {
                Action<string> value2 = uiNotice;
                Action<string> action;
                do
                {
                    action = value2;
                    value2 = System.Threading.Interlocked.CompareExchange<Action<string>>(ref uiNotice, (Action<string>)Delegate.Combine(action, value), value2);
                }
                while (value2 != action);
            }
            remove
            {
                Action<string> value2 = uiNotice;
                Action<string> action;
                do
                {
                    action = value2;
                    value2 = System.Threading.Interlocked.CompareExchange<Action<string>>(ref uiNotice, (Action<string>)Delegate.Remove(action, value), value2);
                }
                while (value2 != action);
            }
        }
        #endregion
        
        #region Public properties
        public CommandService RouteBuilder
        {
            get
            {
                return routeBuilder;
            }
            private set
            {
                routeBuilder = value;
            }
        }

        public DateTime StoppedAt
        {
            get
            {
                return stoppedAt;
            }
            set
            {
                stoppedAt = value;
            }
        }

        public bool RequiresImportToStart
        {
            get
            {
                return requiresImportToStart;
            }
            set
            {
                requiresImportToStart = value;
            }
        }

        public CollectorSettings Settings
        {
            get
            {
                return settings;
            }
        }

        public TextFileSettings AggregateRequests
        {
            get
            {
                return aggregateRequests;
            }
            set
            {
                aggregateRequests = value;
            }
        }

        /// <summary>
        /// Fetched from AggregateRequests for Session.DbID on first read and cached after that, so
        /// AggregateRequests must be assigned before the first read.
        /// </summary>
        public DomainScope DataAggregationPlugin
        {
            get
            {
                if (dataAggregationPlugin == null)
                    dataAggregationPlugin = AggregateRequests.CheckPlugin(Session.DbID);
                return dataAggregationPlugin;
            }
        }

        public bool EntireDataAggregationRequired
        {
            get
            {
                return this.entireDataAggregationRequired;
            }
            set
            {
                this.entireDataAggregationRequired = value;
            }
        }

        /// <summary>
        /// The old session is unhooked and has EnableFunction called before it is replaced; the new
        /// value is hooked unconditionally, so it must not be null.
        /// </summary>
        public SolutionList Session
        {
            get
            {
                return session;
            }
            set
            {
                if (session != null)
                {
                    session.OneTimeActionComplete -= new Action(OnSessionChanged);
                    session.EnableFunction();
                }
                session = value;
                session.OneTimeActionComplete += new Action(OnSessionChanged);
            }
        }

        public string SessionID
        {
            get
            {
                return IncreaseConfig().ToString();
            }
        }

        public Guid IncreaseConfig()
        {
            return session.SessionID;
        }

        public string OriginalTarget
        {
            get
            {
                return session.OriginalTarget;
            }
        }

        public string CollectorId
        {
            get
            {
                return collectorId;
            }
            private set
            {
                collectorId = value;
            }
        }

        public string ConfigurationID
        {
            get
            {
                return configurationId;
            }
            private set
            {
                configurationId = value;
            }
        }

        public DateTime FirstStartedAt
        {
            get
            {
                return firstStartedAt;
            }
            set
            {
                firstStartedAt = value;
            }
        }

        /// <summary>
        /// The lifecycle state is kept in the CommandService, so the route builder and this
        /// collector read the same value.
        /// </summary>
        public CollectorStatus Status
        {
            get
            {
                return RouteBuilder.Status;
            }
            set
            {
                RouteBuilder.Status = value;
            }
        }

        public CollectorStatus GetStatus()
        {
            return Status;
        }

        public bool IsRunning
        {
            get
            {
                return Status == CollectorStatus.Running;
            }
        }

        /// <summary>
        /// Resolves the current ConfigurationID through controller.eae each time it is called.
        /// </summary>
        public string GetConfigurationName()
        {
            return controller.eae(ConfigurationID).Name;
        }

        public string GetConfigurationID()
        {
            return ConfigurationID;
        }

        public TimeSpan GetTraceInterval()
        {
            return RouteBuilder.TraceInterval;
        }

        public ConnectionList Entities
        {
            get
            {
                return entities;
            }
            private set
            {
                entities = value;
            }
        }

        public global::Seldevel.Model.Hosts Hosts
        {
            get
            {
                return hosts;
            }
            private set
            {
                hosts = value;
            }
        }

        public EditorScope TargetHost
        {
            get
            {
                return Hosts.TargetHost;
            }
        }

        /// <summary>
        /// Explicit interface form that returns the same target host as the public property.
        /// </summary>
        IHost ICollector.TargetHost
        {
            get
            {
                return TargetHost;
            }
        }

        public TimeSpan TraceInterval
        {
            get
            {
                return RouteBuilder.TraceInterval;
            }
            set
            {
                RouteBuilder.TraceInterval = value;
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Only the exception message is passed on, and only when a UINotice handler is attached.
        /// </summary>
        private void OnEngineContextException(Exception e)
        {
            if (uiNotice == null)
                return;
            uiNotice(e.Message);
        }

        /// <summary>
        /// A refused message is shown only for timed-out or non-participating packets; every packet
        /// is still handed to RouteBuilder.
        /// </summary>
        private void OnPacketResponse(PacketInformation packetInformation)
        {
            if (packetInformation.IsTimeoutOrNotParticipating && packetInformation.RefusedMessage != null && uiNotice != null)
                uiNotice(packetInformation.RefusedMessage);
            RouteBuilder.ProcessPacket(packetInformation);
        }

        /// <summary>
        /// Returns whether a UINotice handler was attached and received the message.
        /// </summary>
        public bool IncreaseConfig(string message)
        {
            if (uiNotice != null)
            {
                uiNotice(message);
                return true;
            }
            return false;
        }

        private void OnHostCreated(EditorScope newHost)
        {
            if (hostCreated == null)
                return;
            hostCreated(this, newHost);
        }

        /// <summary>
        /// TryGetValue leaves result false for unknown hosts, so they report no alert.
        /// </summary>
        public bool HostHasAlert(int hostID)
        {
            bool result = false;
            bool value = this.hostAlerts.TryGetValue(hostID, out result);
            return result;
        }

        /// <summary>
        /// Stores the flag and notifies only on change. Host 7 with no entry and alert false is
        /// stored and raised because TryGetValue fails; a second call with false returns at the
        /// check.
        /// </summary>
        public void IncreaseConfig(int hostID, bool alert)
        {
            IHost hostByHostID = GetHost(hostID);
            bool flag;
            if (hostAlerts.TryGetValue(hostID, out flag) && flag == alert)
                return;
            hostAlerts[hostID] = alert;
            if (hostHasAlertChanged == null)
                return;
            hostHasAlertChanged(new HostHasAlertChangedArgs()
            {
                HostID = hostID,
                HasAlert = alert
            });
        }

        /// <summary>
        /// Creates the channel on first request, bound to the base transport, and caches it, so
        /// later calls for the same host id return the same object.
        /// </summary>
        public IHostEvents GetHostEvents(int hostID)
        {
            HostEvents dialogStream;
            bool value = hostEvents.TryGetValue(hostID, out dialogStream);
            if (dialogStream == null)
            {
                dialogStream = new HostEvents(hostID, base.Transport);
                hostEvents[hostID] = dialogStream;
            }
            return dialogStream;
        }

        /// <summary>
        /// A host with a positive DbId is passed to session.ConnectBookmark; the collector id is
        /// set on the arguments before the per-host channel and then the collector-wide event see
        /// them.
        /// </summary>
        private void OnHostNameChanged(IHostNameResolutionArgs e)
        {
            EditorScope editorScope = WindowAttribute.IncreaseConfig(GetHost(e.HostID));
            if (editorScope.DbId > 0)
                session.ConnectBookmark(editorScope);
            e.CollectorID = CollectorId;
            HostEvents dialogStream;
            if (hostEvents.TryGetValue(e.HostID, out dialogStream))
                dialogStream.RaiseHostNameChanged(e);
            if (hostNameChanged == null)
                return;
            hostNameChanged(e);
        }

        /// <summary>
        /// The hop goes to the host's channel, then to TraceHopEvent, then to TraceCompleted when
        /// the trace is finished. A handler exception is caught and reported through
        /// EngineException, so it does not propagate back into the route builder.
        /// </summary>
        private void OnTraceHop(ITraceEventArgs e)
        {
            try
            {
                e.CollectorID = CollectorId;
                HostEvents dialogStream;
                if (hostEvents.TryGetValue(e.HostID, out dialogStream))
                    dialogStream.RaiseTraceHop(e);
                if (traceHopEvent != null)
                    traceHopEvent(e);
                if (e.TraceComplete && traceCompleted != null)
                    traceCompleted(e);
            }
            catch (Exception ex)
            {
                if (engineException != null)
                    engineException(ex);
            }
        }

        /// <summary>
        /// Runs when the session raises OneTimeActionComplete, and shows PackageOptions.managerMap
        /// through IncreaseConfig(string).
        /// </summary>
        private void OnSessionChanged()
        {
            IncreaseConfig(PackageOptions.managerMap);
        }

        /// <summary>
        /// Folds a run of samples into one aggregate for one host: sent and lost counts, running
        /// average, minimum and maximum latency, and jitter as the mean absolute change between
        /// consecutive latencies. Both AggregateBucket and GetTraceStatsByHostIDs use it.
        /// </summary>
        private MenuItemTable AggregateTraces(IEnumerable<ActivityTree> trans, EditorScope host)
        {
            MenuItemTable dataPointAggregate = new MenuItemTable
            {
                HostDbId = host.DbId
            };
            // num is the previous latency, num2 counts usable latencies, and num3 sums latency
            // differences for jitter; -1 marks "no previous latency yet".
            float num = -1f;
            int num2 = 0;
            double num3 = 0.0;
            // For a segment that does not start at the beginning of its array, the sample just
            // before it seeds the previous latency and is counted. The first in-range sample then
            // has a predecessor for its jitter difference, and the divisor includes it.
            if (trans is ArraySegment<ActivityTree>)
            {
                ArraySegment<ActivityTree> arraySegment = (ArraySegment<ActivityTree>)trans;
                if (arraySegment.Offset > 0)
                {
                    if (!arraySegment.Array[arraySegment.Offset - 1].TryGetLatency(host, out num))
                        num = -1f;
                    if (num >= 0f)
                        num2++;
                }
            }
            foreach (ActivityTree current in trans)
            {
                float num5;
                // A sample without a latency for this host gets GroupLoader.categoryInstance,
                // which the GroupLoader checks below then classify.
                if (!current.TryGetLatency(host, out num5))
                    num5 = GroupLoader.categoryInstance;
                dataPointAggregate.HasStartStop |= current.IsStartTrace;
                if (num5 >= 0f)
                {
                    dataPointAggregate.SentCount++;
                    // Running mean on ReceivedCount: average × (ReceivedCount − 1) + latency,
                    // divided by ReceivedCount. For example, average 10, ReceivedCount 3 and
                    // latency 16 give (20 + 16) / 3 = 12.
                    dataPointAggregate.LatencyAverage = (dataPointAggregate.LatencyAverage * (float)(dataPointAggregate.ReceivedCount - 1) + num5) / (float)dataPointAggregate.ReceivedCount;
                    // -1 marks minimum and maximum as unset, so the first valid latency fills
                    // both.
                    if (dataPointAggregate.LatencyMaximum == -1f || dataPointAggregate.LatencyMaximum < num5)
                        dataPointAggregate.LatencyMaximum = num5;
                    if (dataPointAggregate.LatencyMinimum == -1f || dataPointAggregate.LatencyMinimum > num5)
                        dataPointAggregate.LatencyMinimum = num5;
                    num2++;
                    // The difference to the previous latency is added only when
                    // GroupLoader.CheckPlugin rejects the previous value; num is overwritten after
                    // every sample, including lost ones.
                    if (!GroupLoader.CheckPlugin(num))
                        num3 += Math.Abs(num - num5);
                }
                else if (GroupLoader.RebuildControl(num5))
                {
                    dataPointAggregate.SentCount++;
                    dataPointAggregate.LostCount++;
                }
                else if (GroupLoader.DeployCommand(num5))
                    dataPointAggregate.HasNonParticipating = true;
                num = num5;
            }
            // Jitter is the summed difference divided by count − 1. Latencies 10, 14 and 11 whose
            // differences 4 and 3 are summed give 7 / (3 − 1) = 3.5; with one or no usable latency
            // it is 0.
            if (num2 > 0)
            {
                int num6 = num2 - 1;
                if (num6 > 0)
                    dataPointAggregate.Jitter = Convert.ToSingle(num3 / (double)num6);
                else
                    dataPointAggregate.Jitter = 0f;
            }
            else
                dataPointAggregate.Jitter = 0f;
            return dataPointAggregate;
        }

        /// <summary>
        /// Copies under the same lock that IncreaseConfig(ProgressInfo) uses when it records the
        /// aggregated range.
        /// </summary>
        public void IncreaseConfig(ProjectAttribute dataAggregationRequirements)
        {
            lock (aggregationRequirements)
                aggregationRequirements.CopyFrom(dataAggregationRequirements);
        }

        /// <summary>
        /// Aggregates the whole session into stored buckets of the configured size, the buckets in
        /// parallel; the progress counts buckets. Afterwards the stored buckets cover the session,
        /// so charts and stats read them.
        /// </summary>
        public void IncreaseConfig(ProgressInfo progress)
        {
            // One worker is shared by all parallel iterations; its progress counters are updated
            // only under progressLock.
            AddinManager worker = new AddinManager
            {
                bucketSize = settings.AggregationBucketSize,
                hostDbIds = Hosts.GetHostDbIDs(),
                progressLock = new object(),
                context = new ToolboxStream.IconOptions { progress = progress, collector = this }
            };
            IDateTimeRange range = GetDataTemporals();
            List<DateTime> bucketStarts = new List<DateTime>();
            // The first start is aligned by ConnectionConverter.IncreaseConfig with the bucket
            // size in ticks, and each further start adds one bucket while it is ≤ range.End. An
            // aligned 10:05, 5-minute buckets and an end of 10:17 give 10:05, 10:10 and 10:15. A
            // bucket size of zero or less yields no buckets rather than an endless loop.
            for (DateTime start = ConnectionConverter.IncreaseConfig(range.Start, worker.bucketSize.Ticks); worker.bucketSize > TimeSpan.Zero && start <= range.End; start = start + worker.bucketSize)
                bucketStarts.Add(start);
            worker.totalOperations = bucketStarts.Count;
            if (progress != null)
                progress.TotalOperations = bucketStarts.Count;
            // Buckets run concurrently; each call reads its own slice from the session into its
            // own ConnectionList.
            Parallel.ForEach(bucketStarts, worker.AggregateBucket);
            // The bucket size and covered range are recorded after Parallel.ForEach returns; from
            // then on stats and charts may read stored buckets.
            lock (aggregationRequirements)
            {
                aggregationRequirements.BucketSize = worker.bucketSize;
                aggregationRequirements.AggregationStart = range.Start;
                aggregationRequirements.AggregationEnd = range.End;
            }
        }

        /// <summary>
        /// The session records the new sample first. An ad-hoc session then switches to
        /// PersistLocally once server settings allow persistence over time and
        /// ControlDictionary.IncreaseConfig accepts the time since FirstStartedAt against the
        /// configured threshold.
        /// </summary>
        private void OnSampleAdded(object sender, ActivityTree trans)
        {
            if (session == null)
                return;
            session.DisablePlugin(trans, Entities, Hosts);
            if (GetPersistenceMode() != SessionPersistenceMode.AdHoc)
                return;
            AdHocSettings adHocSettings = controller.dai.GetServerSettings().AdHocSettings;
            if (!adHocSettings.PersistAdHocsOverTime || !ControlDictionary.IncreaseConfig(DateTime.UtcNow - FirstStartedAt, TimeSpan.FromMinutes(adHocSettings.PersistTimeThresholdMinutes)))
                return;
            SetPersistenceMode(SessionPersistenceMode.PersistLocally);
        }

        /// <summary>
        /// Raw points come from VectorDesigner when no aggregates exist or the point width is too
        /// small (see bucketThresholdFactor); otherwise each stored bucket becomes one point,
        /// indexed by how many point widths its timestamp lies before endTime.
        /// </summary>
        public IDataPointBuckets GetDataPointBuckets(int hostID, DateTime startTime, DateTime endTime, long ticksPerPoint, bool includeJitter)
        {
            // An endTime of DateTime.MinValue is rejected with an exception.
            if (endTime == DateTime.MinValue)
                throw new Exception(string.Format(BuilderResolver.IncreaseConfig(85991), (object)endTime));
            if (aggregationRequirements.IsEmpty || ticksPerPoint * bucketThresholdFactor < aggregationRequirements.BucketSize.Ticks)
                return VectorDesigner.GetCollectivePoints(this, Entities, hostID, startTime, endTime, ticksPerPoint, includeJitter);
            EditorScope hostByHostId = Hosts.GetHostByHostID(hostID);
            List<MenuEditor> dataPointAggregates = DataAggregationPlugin.RebuildControl(hostByHostId.DbId, startTime, endTime);
            List<IDataPointBucket> dataPointBucketList = new List<IDataPointBucket>(dataPointAggregates.Count);
            foreach (MenuEditor current in LineEventArgs.IncreaseConfig<MenuEditor>(dataPointAggregates))
            {
                // UnitNumber counts point widths back from endTime: end 12:00, bucket at 11:50 and
                // 5-minute points give 600 s / 300 s = 2.
                float num = (float)(endTime - current.Timestamp).Ticks / (float)ticksPerPoint;
                // Buckets hold no first sample, so FirstLatency also takes the bucket average;
                // counts are cast to short.
                StoreTree dataPointBucket = new StoreTree()
                {
                    UnitNumber = (int)num,
                    Period = aggregationRequirements.BucketSize.Ticks,
                    IsStartTrace = current.HasStartStop,
                    HasNotParticipating = current.HasNonParticipating,
                    AverageLatency = current.LatencyAverage,
                    FirstLatency = current.LatencyAverage,
                    LatencyCount = (short)current.SentCount,
                    LostPacketCount = (short)current.LostCount,
                    Jitter = current.Jitter
                };
                dataPointBucketList.Add(dataPointBucket);
            }
            return new SolutionEventArgs(dataPointBucketList);
        }

        public SessionPersistenceMode GetPersistenceMode()
        {
            return session.PersistenceMode;
        }

        /// <summary>
        /// Does nothing when the mode is unchanged; session.SortWindow applies the new mode before
        /// listeners hear about it.
        /// </summary>
        public void SetPersistenceMode(SessionPersistenceMode newMode)
        {
            SessionPersistenceMode persistenceMode = session.PersistenceMode;
            if (persistenceMode == newMode)
                return;
            session.SortWindow(newMode);
            if (persistenceModeChanged == null)
                return;
            persistenceModeChanged(new Seldevel.Controller.SessionPersistenceModeChangedEventArgs()
            {
                OldMode = persistenceMode,
                NewMode = newMode
            });
        }

        /// <summary>
        /// Does nothing without a session. The request is logged in btu under its lock, then the
        /// session loads the range plus extraSamplesBefore earlier samples into Entities.
        /// </summary>
        public void EnsureSampleRangeLoaded(DateTime startTime, DateTime endTime, int extraSamplesBefore)
        {
            if (session == null)
                return;
            lock (btu)
            {
                btu.RemoveAll(cachedRange => cachedRange.LoadedTo < startTime);
                btu.Add(new ToolboxStream.ComponentEventArgs()
                {
                    DateRequested = DateTime.UtcNow,
                    LoadedTo = startTime
                });
            }
            session.BatchBuildMenuItem(Entities, Hosts, startTime, endTime, extraSamplesBefore);
        }

        /// <summary>
        /// Averages the target host's latency over the samples around the range, walking them
        /// newest first.
        /// </summary>
        public float GetTargetHostAverageLatency(DateTime startTime, DateTime endTime)
        {
            EnsureSampleRangeLoaded(startTime, endTime, 2);
            // A negative result from PrintOptions is treated as the bitwise complement of an
            // insertion index.
            int num1 = Entities.SampleSets.PrintOptions(startTime);
            int num2 = Entities.SampleSets.PrintOptions(endTime);
            if (num1 < 0)
                num1 = ~num1;
            // Widens the window by one sample before the start and one after the end, clamped to
            // the list. With Count 10, a start found at 3 becomes 2, and an end insertion index of
            // 10 becomes 9.
            if (num1 > 0)
                --num1;
            if (num2 < 0)
                num2 = ~num2;
            if (num2 < Entities.SampleSets.Count - 1)
                ++num2;
            else if (num2 == Entities.SampleSets.Count)
                --num2;
            float num3 = 0.0f;
            float num4 = 0.0f;
            for (int index = num2; index >= num1; --index)
            {
                ActivityTree activityTree = Entities.SampleSets.Values[index];
                Dictionary<int, ushort> dictionary = new Dictionary<int, ushort>();
                ushort num5 = 0;
                // The hop index for the target host is looked up in each sample's route; a route
                // without the target host, or an incomplete one, leaves num5 at 0, which the next
                // check skips.
                if (!dictionary.TryGetValue(activityTree.Route.RouteId, out num5) && activityTree.Route.IncreaseConfig(Hosts.TargetHost.HostID, out num5) && activityTree.Route.IsComplete)
                    dictionary.Add(activityTree.Route.RouteId, num5);
                if ((int)num5 != 0)
                {
                    float num6;
                    // Latencies that GroupLoader.CheckPlugin accepts are left out of both the sum
                    // and the count.
                    if (activityTree.HostLatencies.TryGetValue(num5, out num6) && !GroupLoader.CheckPlugin(num6))
                    {
                        num3 += num6;
                        ++num4;
                    }
                }
            }
            // Returns 0 when nothing was summed; otherwise it returns the mean, for example (12 +
            // 18) / 2 = 15.
            return (double)num3 != 0.0 ? num3 / num4 : 0.0f;
        }

        /// <summary>
        /// True only while Paused with a target host different from StreamEventArgs.managerMap;
        /// Start refuses to run otherwise.
        /// </summary>
        public bool dxl()
        {
            if (Status == CollectorStatus.Paused)
                return TargetHost != StreamEventArgs.managerMap;
            return false;
        }

        /// <summary>
        /// Allowed only from Uninitialized. It builds the target from the name, address and the
        /// alias from ControlService.IncreaseConfig(target), then moves to Paused so Start can run.
        /// </summary>
        public void IncreaseConfig(string target, IPAddress address, string hostName)
        {
            if (Status != CollectorStatus.Uninitialized)
                throw new Exception(BuilderResolver.IncreaseConfig(86066));
            EditorScope hostParameters = new EditorScope(hostName, address, ControlService.IncreaseConfig(target).Alias);
            RebuildControl(hostParameters);
            Status = CollectorStatus.Paused;
        }

        public void RebuildControl(EditorScope host)
        {
            Hosts.SetTargetHost(host);
        }

        /// <summary>
        /// Allowed only from Uninitialized. It adopts a stored session: PublishReference fills
        /// Entities and Hosts and reports the earliest and latest sample times, then the samples
        /// near the end are loaded and popular routes are set before the collector becomes Paused.
        /// </summary>
        public void RebuildControl(SolutionList session)
        {
            if (Status != CollectorStatus.Uninitialized)
                throw new Exception(BuilderResolver.IncreaseConfig(86066));
            Session = session;
            DateTime earliestStartDatime;
            DateTime latestendDatime;
            Session.PublishReference(Entities, Hosts, out earliestStartDatime, out latestendDatime);
            // The window ends at the latest sample time and begins at DomainQueue.IncreaseConfig
            // of that time and ten seconds, plus two extra earlier samples.
            Session.BatchBuildMenuItem(Entities, Hosts, DomainQueue.IncreaseConfig(latestendDatime, TimeSpan.FromSeconds(10.0)), latestendDatime, 2);
            List<ActionInvoker> candidateRoutes = Session.DeployCommand(Entities, Hosts, 100);
            RouteBuilder.PopularRoutes = candidateRoutes;
            // The loaded session's own time span becomes the collector's start and stop times, so
            // GetDataTemporals covers the stored data.
            FirstStartedAt = earliestStartDatime;
            StoppedAt = latestendDatime;
            Status = CollectorStatus.Paused;
        }

        /// <summary>
        /// The checks run in order: settings, then dxl (Paused with a target), then the import
        /// flag. FirstStartedAt is set only on the first start, so resuming keeps the original
        /// start.
        /// </summary>
        public CollectorStatus Start()
        {
            if (settings == null)
                throw new Exception(BuilderResolver.IncreaseConfig(86125));
            if (!dxl())
                throw new Exception(BuilderResolver.IncreaseConfig(86263));
            if (RequiresImportToStart)
                throw new RequiresImportToStartException();
            DateTime first = FirstStartedAt;
            if (first == default(DateTime))
                FirstStartedAt = DateTime.UtcNow;
            // Status is Running before the request is sent, so UpdateEngineIfRunning calls made
            // during or after this see a running collector.
            Status = CollectorStatus.Running;
            engine.IncreaseConfig(RouteBuilder.CreateTraceRequest(true));
            RaiseStatusChanged(CollectorAction.Started);
            return Status;
        }

        /// <summary>
        /// The engine is released and the token cancelled before the status becomes Closed. Dispose
        /// is called last; it calls Close for an active collector, and the status already being
        /// Closed stops that from repeating.
        /// </summary>
        public CollectorStatus Close()
        {
            engine.RebuildControl(CollectorId);
            cancellation.Cancel();

            engine.CopyResource(CollectorId);
            StoppedAt = DateTime.UtcNow;
            Status = CollectorStatus.Closed;
            if (Session != null)
                Session.EnableFunction();
            RaiseStatusChanged(CollectorAction.Closed);
            Dispose();
            return Status;
        }

        /// <summary>
        /// engine.RebuildControl(CollectorId) runs before the Running check, and a collector that
        /// is not Running throws with its status in the message.
        /// </summary>
        public CollectorStatus Pause()
        {
            engine.RebuildControl(CollectorId);
            if (Status != CollectorStatus.Running)
                throw new Exception(string.Format(BuilderResolver.IncreaseConfig(86479), (object)Status));
            StoppedAt = DateTime.UtcNow;
            Status = CollectorStatus.Paused;
            RaiseStatusChanged(CollectorAction.Paused);
            return Status;
        }

        /// <summary>
        /// A focusDateStart equal to DateTime.MinValue ticks (0) exports the whole session; any
        /// other value exports that tick range. The bytes are decoded as UTF-8.
        /// </summary>
        public string GetCsvString(bool wideFormat, string dateFormat, long focusDateStart, long focusDateEnd)
        {
            System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
            FunctionHelper range = StoreEditor.managerMap;
            long num = focusDateStart;
            DateTime dateTime = DateTime.MinValue;
            if (num != dateTime.Ticks)
                range = new FunctionHelper()
                {
                    Start = focusDateStart,
                    End = focusDateEnd
                };
            IncreaseConfig((System.IO.Stream)memoryStream, wideFormat, dateFormat, range);
            return Encoding.UTF8.GetString(memoryStream.ToArray());
        }

        /// <summary>
        /// Writes complete samples as CSV while holding the Entities lock; nothing is written when
        /// there are none. The columns follow the hosts of the last sample's route, and hosts
        /// missing from an older sample's route get GroupLoader.categoryInstance.
        /// </summary>
        public void IncreaseConfig(System.IO.Stream outStream, bool wideFormat = false, string dateFormat = "u", FunctionHelper range = null)
        {
            lock (Entities)
            {
                IEnumerable<ActivityTree> activityTrees = IncreaseConfig(range);
                if (activityTrees.Any<ActivityTree>())
                {
                    DeviceInvoker csvWriter = new DeviceInvoker();
                    ActionInvoker routeDefinition = activityTrees.Last<ActivityTree>().Route;
                    Func<DateTime, string> func = DeviceSet.managerMap;
                    // dateFormat is compared with two resolved format names; either one installs
                    // its own formatter, and otherwise func keeps DeviceSet.managerMap.
                    if (RegistrySerializer.IncreaseConfig(dateFormat, BuilderResolver.IncreaseConfig(5056)))
                        func = date => date.ToString(BuilderResolver.IncreaseConfig(86677));
                    else if (RegistrySerializer.IncreaseConfig(dateFormat, BuilderResolver.IncreaseConfig(5063)))
                        func = date => date.ToLocalTime().ToString(BuilderResolver.IncreaseConfig(5957));
                    // Wide layout: a host list, then the sample dates on one line, then one line
                    // per hop key holding that host's latencies for every sample.
                    if (wideFormat)
                    {
                        if (!string.IsNullOrEmpty(dateFormat))
                            csvWriter.IncreaseConfig(BuilderResolver.IncreaseConfig(86582));
                        foreach (KeyValuePair<ushort, EditorScope> keyValuePair in routeDefinition.Hosts)
                        {
                            csvWriter.IncreaseConfig(MethodEditor.managerMap);
                            csvWriter.RebuildControl(keyValuePair.Key.ToString());
                            csvWriter.RebuildControl(keyValuePair.Value.PreferredName);
                            csvWriter.RebuildControl(PackageResolver.dyi(keyValuePair.Value.IPAddress));
                        }
                        csvWriter.IncreaseConfig(BuilderResolver.IncreaseConfig(4493));
                        // One builder per hop key collects a host's latencies across all samples,
                        // separated by a resolved separator from the second value on.
                        Dictionary<ushort, StringBuilder> dictionary = new Dictionary<ushort, StringBuilder>();
                        foreach (ActivityTree activityTree in activityTrees)
                        {
                            if (func != null)
                                csvWriter.RebuildControl(func(activityTree.TraceDatime));
                            foreach (KeyValuePair<ushort, EditorScope> keyValuePair in routeDefinition.Hosts)
                            {
                                StringBuilder rowBuilder;
                                if (!dictionary.TryGetValue(keyValuePair.Key, out rowBuilder))
                                {
                                    rowBuilder = new StringBuilder();
                                    dictionary[keyValuePair.Key] = rowBuilder;
                                }
                                else
                                    rowBuilder.Append(BuilderResolver.IncreaseConfig(2661));
                                ushort index = 0;
                                float num = activityTree.Route.IncreaseConfig(keyValuePair.Value.HostID, out index) ? activityTree.HostLatencies[index] : GroupLoader.categoryInstance;
                                // InvariantCulture keeps the decimal separator independent of the
                                // machine locale, which CSV readers rely on.
                                string dataRow = GroupLoader.IncreaseConfig(num, 2, string.Empty, (IFormatProvider)CultureInfo.InvariantCulture);
                                rowBuilder.Append(dataRow);
                            }
                        }
                        foreach (KeyValuePair<ushort, EditorScope> keyValuePair in routeDefinition.Hosts)
                        {
                            csvWriter.IncreaseConfig(keyValuePair.Key.ToString());
                            csvWriter.RebuildControl(dictionary[keyValuePair.Key].ToString());
                        }
                    }
                    else
                    {
                        // Narrow layout: the same host list, then one line per sample with its
                        // date followed by one latency per host.
                        csvWriter.IncreaseConfig(BuilderResolver.IncreaseConfig(86607));
                        foreach (KeyValuePair<ushort, EditorScope> keyValuePair in routeDefinition.Hosts)
                        {
                            csvWriter.IncreaseConfig(MethodEditor.managerMap);
                            csvWriter.RebuildControl(keyValuePair.Key.ToString());
                            csvWriter.RebuildControl(keyValuePair.Value.PreferredName);
                            csvWriter.RebuildControl(PackageResolver.dyi(keyValuePair.Value.IPAddress));
                        }
                        csvWriter.IncreaseConfig(BuilderResolver.IncreaseConfig(86640));
                        foreach (ActivityTree activityTree in activityTrees)
                        {
                            csvWriter.IncreaseConfig(MethodEditor.managerMap);
                            if (func != null)
                                csvWriter.RebuildControl(func(activityTree.TraceDatime));
                            foreach (KeyValuePair<ushort, EditorScope> keyValuePair in routeDefinition.Hosts)
                            {
                                ushort index = 0;
                                float num = activityTree.Route.IncreaseConfig(keyValuePair.Value.HostID, out index) ? activityTree.HostLatencies[index] : GroupLoader.categoryInstance;
                                string str = GroupLoader.IncreaseConfig(num, 2, string.Empty, (IFormatProvider)CultureInfo.InvariantCulture);
                                csvWriter.RebuildControl(str);
                            }
                        }
                    }
                    csvWriter.IncreaseConfig(outStream);
                }
            }
        }

        /// <summary>
        /// Without a range (BuilderFactory.IncreaseConfig against StoreEditor.managerMap), it loads
        /// everything since FirstStartedAt; otherwise it loads the tick range and keeps samples
        /// from start up to but excluding end. The result is lazy over Entities, so callers
        /// enumerate it under the Entities lock, as export does.
        /// </summary>
        public IEnumerable<ActivityTree> IncreaseConfig(FunctionHelper range)
        {
            IEnumerable<ActivityTree> trans2;
            if (BuilderFactory.IncreaseConfig(range, StoreEditor.managerMap))
            {
                EnsureSampleRangeLoaded(FirstStartedAt, DateTime.UtcNow, 2);
                trans2 = (IEnumerable<ActivityTree>)Entities.SampleSets.Values;
            }
            else
            {
                DateTime startValue = new DateTime(range.Start);
                DateTime endValue = new DateTime(range.End);
                EnsureSampleRangeLoaded(startValue, endValue, 2);
                // SkipWhile and TakeWhile rely on SampleSets being ordered by time; the first
                // sample at or after endValue ends the sequence.
                trans2 = Entities.SampleSets.Values.SkipWhile<ActivityTree>(route => route.TraceDatime < startValue).TakeWhile<ActivityTree>(route => route.TraceDatime < endValue);
            }
            return trans2.Where<ActivityTree>(x => x.IsComplete);
        }

        /// <summary>
        /// -1 returns all samples since FirstStartedAt. Otherwise, while fewer than numberOfTraces
        /// are loaded, it steps back one hour from the oldest sample (at most 24 times) and loads
        /// to now, then keeps the newest numberOfTraces. Filtering for complete samples can leave
        /// fewer.
        /// </summary>
        public IEnumerable<ActivityTree> IncreaseConfig(int numberOfTraces)
        {
            IEnumerable<ActivityTree> trans2;
            if (numberOfTraces == -1)
            {
                EnsureSampleRangeLoaded(FirstStartedAt, DateTime.UtcNow, 2);
                trans2 = (IEnumerable<ActivityTree>)Entities.SampleSets.Values;
            }
            else
            {
                int num = 0;
                // Each pass checks the count, moves time back an hour, then loads from time; the
                // first pass therefore loads from one hour before the oldest sample, or before now
                // when none exist.
                for (DateTime time = Entities.SampleSets.Count != 0 ? Entities.SampleSets.Values[0].TraceDatime : DateTime.Now; Entities.SampleSets.Values.Count < numberOfTraces && num++ < 24; EnsureSampleRangeLoaded(time, DateTime.UtcNow, 2))
                    time = time.AddHours(-1.0);
                trans2 = Entities.SampleSets.Values.Skip<ActivityTree>(Math.Max(0, Entities.SampleSets.Values.Count - numberOfTraces)).ToList<ActivityTree>();
            }
            return trans2.Where<ActivityTree>(x => x.IsComplete);
        }

        /// <summary>
        /// Carries the status current at raise time, so Start, Pause and Close set Status before
        /// calling this.
        /// </summary>
        private void RaiseStatusChanged(CollectorAction action)
        {
            if (statusChanged == null)
                return;
            CollectorStatusEventArgs eventArgs = new CollectorStatusEventArgs();
            eventArgs.Action = action;
            eventArgs.CollectorID = CollectorId;
            eventArgs.NewStatus = Status;
            statusChanged(eventArgs);
        }

        /// <summary>
        /// Returns a new list, so callers can change it without touching Entities.Comments.
        /// </summary>
        public List<IComment> GetComments()
        {
            List<IComment> commentList = new List<IComment>();
            commentList.AddRange((IEnumerable<IComment>)Entities.Comments);
            return commentList;
        }

        /// <summary>
        /// Create stores a wrapped copy through the session and writes the new ID back into the
        /// caller's object. Update also stores through the session, then replaces every list entry
        /// with the same ID with a converted copy. Delete removes the entries and the stored
        /// comment. The event is raised for any action value, and the caller's object is returned.
        /// </summary>
        public IComment UpdateComment(IComment comment, CommentAction action = CommentAction.Create)
        {
            if (RequiresImportToStart)
                throw new RequiresImportToStartException();
            if (action == CommentAction.Create || action == CommentAction.Update)
            {
                IconList comment1 = new IconList(comment);
                Session.ExtractBitmap(comment1);
                if (action == CommentAction.Create)
                {
                    comment.ID = comment1.ID;
                    Entities.Comments.Add(comment1);
                }
                else
                {
                    int num = Entities.Comments.RemoveAll(x => x.ID == comment.ID);
                    Entities.Comments.Add(DriveSerializer.IncreaseConfig(comment));
                }
            }
            else if (action == CommentAction.Delete)
            {
                Entities.Comments.RemoveAll(x => x.ID == comment.ID);
                Session.DisposeToolbox(comment.ID);
            }
            if (commentsChanged != null)
                commentsChanged(new CommentChangedArgs()
                {
                    Action = action,
                    Comment = comment
                });
            return comment;
        }

        public IHost GetTargetHost()
        {
            return TargetHost;
        }

        /// <summary>
        /// Returns -1 when no host has that address.
        /// </summary>
        public int FindHostByIP(IPAddress ip)
        {
            int? nullable = Hosts.FindHostByIP(ip)?.HostID;
            if (nullable.HasValue)
                return nullable.Value;
            return -1;
        }

        public IHost GetHost(int hostID)
        {
            return Hosts.GetHostByHostID(hostID);
        }

        /// <summary>
        /// The result keeps the order of hostIDs, one GetHost call per entry.
        /// </summary>
        public IHost[] GetHosts(int[] hostIDs)
        {
            IHost[] hostArray = new IHost[hostIDs.Length];
            for (int index = 0; index < hostIDs.Length; ++index)
                hostArray[index] = GetHost(hostIDs[index]);
            return hostArray;
        }

        /// <summary>
        /// Stats cover the hosts of the route active at endDatime. When the session has no route
        /// for it, the sample at or after endDatime is used instead, clamped to the last one; with
        /// no samples at all, ActivatorSite.managerMap is returned.
        /// </summary>
        public IRouteHostStats GetTraceStats(DateTime startDatime, DateTime endDatime, int[] StatDefIDs)
        {
            ActionInvoker trDef = Session.ExitPane(Entities, Hosts, endDatime);
            if (trDef == null)
            {
                lock (Entities)
                {
                    ConnectionList connectionList = Entities;
                    int index = connectionList.SampleSets.PrintOptions(endDatime);
                    if (index < 0)
                        index = ~index;
                    // An insertion index equal to Count moves to the last sample; with Count 0
                    // this gives -1, which the next check rejects.
                    if (index == Entities.SampleSets.Count)
                        index = Entities.SampleSets.Count - 1;
                    if (index >= Entities.SampleSets.Count || index < 0)
                        return ActivatorSite.managerMap;
                    trDef = Entities.SampleSets.Values[index].Route;
                }
            }
            int[] hostIDs = trDef.Hosts.GetHostIDs();
            IRouteHostStats hostStatsByHostIds = GetTraceStatsByHostIDs(hostIDs, startDatime, endDatime, StatDefIDs);
            hostStatsByHostIds.RouteHosts = hostIDs;
            return hostStatsByHostIds;
        }

        /// <summary>
        /// For each host it combines three parts: a raw-sample aggregate before the first stored
        /// bucket, the stored buckets, and a raw-sample aggregate after the last bucket up to
        /// endTime. It then writes weighted averages, extremes, counts and the last latency into
        /// the selector's slots.
        /// </summary>
        public IRouteHostStats GetTraceStatsByHostIDs(int[] hostIDs, DateTime startTime, DateTime endTime, int[] StatDefIDs)
        {
            PageFactory results = new PageFactory();
            DateTime time1 = startTime;
            DateTime time2 = FirstStartedAt;

            // The start is clamped to FirstStartedAt; with either bound still DateTime.MinValue,
            // empty results are returned.
            if (time1 < time2)
                startTime = FirstStartedAt;
            if (startTime == DateTime.MinValue || endTime == DateTime.MinValue)
                return results;
            results.Stats = Client.IncreaseConfig(hostIDs.Length);
            ActionLoader selector = controller.get_EnableFunction().IncreaseConfig(StatDefIDs);
            string processDescription = MethodEditor.managerMap;
            ProjectOptions<string> autoNameFormatter = selector.ConfigName;
            if (autoNameFormatter != null)
                processDescription = controller.eae(ConfigurationID).Name;
            ConnectionList connectionList = new ConnectionList();
            // Stored buckets are used only when aggregates exist and the bucket boundary computed
            // from endTime by DomainQueue.IncreaseConfig lies after startTime.
            bool flag = !aggregationRequirements.IsEmpty && DomainQueue.IncreaseConfig(endTime, aggregationRequirements.BucketSize) > startTime;
            for (int index = 0; index < hostIDs.Length; ++index)
            {
                EditorScope host = Hosts.GetHostByHostID(hostIDs[index]);
                List<MenuEditor> buckets = flag ? DataAggregationPlugin.RebuildControl(host.DbId, startTime, DomainQueue.IncreaseConfig(endTime, aggregationRequirements.BucketSize)) : new List<MenuEditor>();

                MenuItemTable beginningBucketDataPoint = PathHelper.managerMap;

                DateTime actualEndingBucketTime;
                if (flag && buckets.Any<MenuEditor>())
                {
                    DateTime endingBucketTime = buckets.First<MenuEditor>().Timestamp;
                    MenuEditor lastBucket = buckets.Last<MenuEditor>();
                    // The last bucket's timestamp is moved by SolutionConverter.IncreaseConfig
                    // with the bucket size, the same helper AggregateBucket uses for a bucket's
                    // end; the raw tail starts there.
                    DateTime time = SolutionConverter.IncreaseConfig(lastBucket.Timestamp, aggregationRequirements.BucketSize);
                    lastBucket.Timestamp = time;
                    actualEndingBucketTime = time;
                    // Raw samples from startTime to the first bucket's timestamp fill the partial
                    // bucket at the front, timestamped at startTime.
                    ArraySegment<ActivityTree> trans = Session.CloseTextFile(connectionList, Hosts, startTime, endingBucketTime);
                    if (trans.Any<ActivityTree>())
                    {
                        beginningBucketDataPoint = AggregateTraces(trans, host);
                        beginningBucketDataPoint.Timestamp = startTime;
                    }
                }
                else
                    actualEndingBucketTime = startTime;

                List<ActivityTree> trans1 = Session.CloseTextFile(connectionList, Hosts, actualEndingBucketTime, endTime).ToList<ActivityTree>();
                lock (Entities)
                {
                    int num = 0;
                    // Without session samples, the cut-off is one tick before the tail start, so
                    // samples held in Entities from that moment on are included.
                    DateTime dateTime = actualEndingBucketTime.AddTicks(-1L);
                    if (trans1.Any<ActivityTree>())
                    {
                        dateTime = trans1.Last<ActivityTree>().TraceDatime;
                        num = Entities.SampleSets.PrintOptions(dateTime);
                        // Scanning Entities starts just after the last sample the session
                        // returned; an exact match at index i starts at i + 1, and a miss at ~k
                        // starts at k.
                        num = num >= 0 ? num + 1 : ~num;
                    }
                    for (; num < Entities.SampleSets.Count; ++num)
                    {
                        IList<DateTime> sampleTimes = Entities.SampleSets.Keys;
                        DateTime key = sampleTimes[num];
                        if (key > dateTime && key <= endTime)
                            trans1.Add(Entities.SampleSets.Values[num]);
                        if (key > endTime)
                            break;
                    }
                }
                // This is the same list as buckets, so the tail and the leading aggregate are
                // added to the bucket list itself.
                List<MenuEditor> dataPointAggregateList = buckets;

                if (trans1.Any<ActivityTree>())
                {
                    MenuItemTable dataPointAggregate = AggregateTraces(trans1, host);
                    dataPointAggregate.Timestamp = actualEndingBucketTime;
                    dataPointAggregateList.Add(dataPointAggregate);
                }
                if (beginningBucketDataPoint != null)
                    dataPointAggregateList.Insert(0, beginningBucketDataPoint);
                IconInvoker statData = new IconInvoker(host.HostID, StoreConverter.General, selector);
                statData.StartTime = startTime;
                statData.EndTime = endTime;
                double num1 = 0.0;
                double num2 = 0.0;
                double num3 = 0.0;
                float num4 = -1f;
                float num5 = -1f;
                int num6 = 0;
                int num7 = 0;
                foreach (MenuEditor aggregate in dataPointAggregateList)
                {
                    MenuItemTable dataPointAggregate1 = EditorSettings.IncreaseConfig(aggregate);
                    num6 += dataPointAggregate1.LostCount;
                    num7 += dataPointAggregate1.SentCount;
                    // Latency and jitter are weighted by ReceivedCount: buckets with averages 10
                    // over 4 samples and 20 over 1 give (40 + 20) / 5 = 12.
                    num1 += dataPointAggregate1.LatencyAverage * dataPointAggregate1.ReceivedCount;
                    num2 += dataPointAggregate1.ReceivedCount;
                    num3 += dataPointAggregate1.Jitter * dataPointAggregate1.ReceivedCount;
                    // -1 marks an unset minimum or maximum in both the buckets and the running
                    // values, so they are skipped and later reported as NaN.
                    if (dataPointAggregate1.LatencyMinimum > -1f && (num4 == -1f || num4 > dataPointAggregate1.LatencyMinimum))
                        num4 = dataPointAggregate1.LatencyMinimum;
                    if (dataPointAggregate1.LatencyMaximum > -1f && (num5 == -1f || num5 < dataPointAggregate1.LatencyMaximum))
                        num5 = dataPointAggregate1.LatencyMaximum;
                }
                float latency = 0.0f;
                bool flag2 = false;
                if (trans1.Any<ActivityTree>())
                {
                    // The last latency is taken from the newest raw sample with a latency ≥ 0 or
                    // one accepted by GroupLoader.RebuildControl; without raw samples it comes
                    // from the first bucket average ≥ 0 in the order LineEventArgs.IncreaseConfig
                    // yields.
                    for (int index1 = trans1.Count - 1; index1 >= 0; --index1)
                    {
                        if (trans1[index1].TryGetLatency(host, out latency) && (latency >= 0f || GroupLoader.RebuildControl(latency)))
                        {
                            flag2 = true;
                            break;
                        }
                    }
                }
                else
                {
                    foreach (MenuEditor aggregateDataPoint in LineEventArgs.IncreaseConfig<MenuEditor>(dataPointAggregateList))
                    {
                        if (aggregateDataPoint.LatencyAverage >= 0f)
                        {
                            latency = aggregateDataPoint.LatencyAverage;
                            flag2 = true;
                            break;
                        }
                    }
                }
                if (!flag2)
                    latency = GroupLoader.categoryInstance;
                ProjectOptions<float> lastLatency = selector.LastLatency;
                lastLatency[statData, 0.0f] = latency;
                // With no received samples, the average, minimum, maximum and jitter are all NaN,
                // while lost and total counts are still written.
                if (num2 > 0.0)
                {
                    ProjectOptions<float> average = selector.Average;
                    average[statData, 0.0f] = (float)(num1 / num2);
                    ProjectOptions<float> min = selector.Minimum;
                    float minimum;
                    if (num4 == -1f)
                        minimum = float.NaN;
                    else
                        minimum = num4;
                    min[statData, 0.0f] = minimum;
                    ProjectOptions<float> max = selector.Maximum;
                    float maximum;
                    if (num5 == -1f)
                        maximum = float.NaN;
                    else
                        maximum = num5;
                    max[statData, 0.0f] = maximum;
                    selector.Jitter[statData, 0.0f] = (float)(num3 / num2);
                }
                else
                {
                    ProjectOptions<float> jitter = selector.Jitter;
                    jitter[statData, 0.0f] = float.NaN;
                    ProjectOptions<float> average = selector.Average;
                    average[statData, 0.0f] = float.NaN;
                    ProjectOptions<float> min = selector.Minimum;
                    min[statData, 0.0f] = float.NaN;
                    ProjectOptions<float> max = selector.Maximum;
                    max[statData, 0.0f] = float.NaN;
                }
                ProjectOptions<int> lostPacketCount = selector.LostPacketCount;
                lostPacketCount[statData, 0] = num6;
                ProjectOptions<int> totalPacketCount = selector.TotalPacketCount;
                totalPacketCount[statData, 0] = num7;
                // ConfigName is filled with the configuration name only when the selector requests
                // it.
                if (processDescription != null)
                    selector.ConfigName[statData, null] = processDescription;
                if (selector.CollectorStatus != null)
                {
                    ProjectOptions<CollectorStatus> collectorStatus = selector.CollectorStatus;
                    collectorStatus[statData, CollectorStatus.Uninitialized] = Status;
                }
                results.Stats[index] = statData;
            }
            return results;
        }

        /// <summary>
        /// Returns false when there is no session.
        /// </summary>
        public bool HasBeenPersisted()
        {
            if (Session != null)
                return Session.RebuildControl != false;
            return false;
        }

        /// <summary>
        /// Settings are copied from the configuration on every call, so re-applying the same id
        /// refreshes them without notice; the engine update and event follow only a change of id.
        /// An empty PingTypeID defaults to the first entry of SymbolSettings.ctu.
        /// </summary>
        public void SetConfiguration(string configID)
        {
            ServerConfiguration serverConfiguration = controller.eae(configID);
            bool flag = ConfigurationID != serverConfiguration.ID;
            ConfigurationID = serverConfiguration.ID;
            settings.CopyFrom(serverConfiguration.Engine);
            settings.ConfigurationID = serverConfiguration.ID;
            if (string.IsNullOrEmpty(settings.PingTypeID))
                settings.PingTypeID = SymbolSettings.ctu[0].ID;
            if (!flag)
                return;
            this.UpdateEngineIfRunning();
            if (configurationChanged == null)
                return;
            configurationChanged(new ConfigurationChangedArgs()
            {
                CollectorID = CollectorId,
                ConfigurationID = ConfigurationID,
                ConfigurationName = GetConfigurationName()
            });
        }

        /// <summary>
        /// A zero interval or an unchanged one is ignored; otherwise the running engine gets a new
        /// trace request and listeners are told.
        /// </summary>
        public void SetTraceInterval(TimeSpan interval)
        {
            if (interval == default(TimeSpan))
                return;
            if (RouteBuilder.TraceInterval == interval)
                return;
            RouteBuilder.TraceInterval = interval;
            this.UpdateEngineIfRunning();
            if (traceIntervalChanged == null)
                return;
            traceIntervalChanged(new Seldevel.Controller.TraceIntervalChangedArgs()
            {
                Interval = interval,
                CollectorID = CollectorId
            });
        }

        /// <summary>
        /// A paused or closed collector sends nothing; Start sends its own request, built with true
        /// instead of false.
        /// </summary>
        private void UpdateEngineIfRunning()
        {
            if (!IsRunning)
                return;
            engine.IncreaseConfig(RouteBuilder.CreateTraceRequest(false));
        }

        /// <summary>
        /// The range starts at FirstStartedAt and ends at the later of StoppedAt and the newest
        /// loaded sample. If that end is MinValue or MaxValue, it becomes now for a collector that
        /// never started, or FirstStartedAt otherwise.
        /// </summary>
        public IDateTimeRange GetDataTemporals()
        {
            lock (Entities)
            {
                DateTimeRange dateTimeRange = new DateTimeRange()
                {
                    Start = FirstStartedAt,
                    End = StoppedAt > Entities.NewestSampleLoadedTo ? StoppedAt : Entities.NewestSampleLoadedTo
                };
                if (dateTimeRange.End == DateTime.MinValue || dateTimeRange.End == DateTime.MaxValue)
                {
                    DateTime dateTime = FirstStartedAt;

                    if (dateTime == default(DateTime))
                        dateTimeRange.End = DateTime.UtcNow;
                    else
                        dateTimeRange.End = FirstStartedAt;
                }
                return (IDateTimeRange)dateTimeRange;
            }
        }

        /// <summary>
        /// Returns the first comment in list order within maxDiffMinutes, not the closest: for
        /// comments at 10:00 and 10:04, date 10:03 and a limit of 5, the 10:00 one is returned.
        /// </summary>
        public IComment GetComment(DateTime date, double maxDiffMinutes)
        {
            Seldevel.Model.IComment aggregateComment = PackageScope.managerMap;
            if (Entities.Comments != null)
            {
                foreach (IconList comment in Entities.Comments)
                {
                    if (Math.Abs((date - comment.Date).TotalMinutes) <= maxDiffMinutes)
                    {
                        aggregateComment = comment;
                        break;
                    }
                }
            }
            return aggregateComment;
        }

        /// <summary>
        /// An active collector is closed first; Close calls Dispose again, and because the status
        /// is then Closed, that nested call skips this step.
        /// </summary>
        public override void Dispose()
        {
            if (Status != CollectorStatus.Uninitialized && Status != CollectorStatus.Closed)
                Close();
            foreach (KeyValuePair<int, HostEvents> entry in hostEvents)
                entry.Value.Dispose();
            hostEvents.Clear();
            Entities.IncreaseConfig();
            base.Dispose();
        }

        /// <summary>
        /// Clears the name, then calls dyo on the host.
        /// </summary>
        public void ReResolveDnsName(int hostID)
        {
            EditorScope editorScope = WindowAttribute.IncreaseConfig(GetHost(hostID));
            editorScope.IncreaseConfig(string.Empty);
            editorScope.dyo();
        }

        public void RenameHost(int hostID, string newName)
        {
            EditorScope editorScope = WindowAttribute.IncreaseConfig(GetHost(hostID));
            editorScope.IncreaseConfig(newName);
        }

        /// <summary>
        /// Order matters: the session stores entities and hosts, cancellation is checked,
        /// aggregation runs, and cancellation is checked again. The import flag is cleared only
        /// when neither check throws OperationCanceledException.
        /// </summary>
        public void PersistEntities(string progressLoaderID)
        {
            ProgressInfo progressInfo = controller.ead(progressLoaderID);
            session.LoadToolbox(Entities, Hosts, progressInfo);
            progressInfo.CancelTokenSource.Token.ThrowIfCancellationRequested();
            IncreaseConfig(progressInfo);
            progressInfo.CancelTokenSource.Token.ThrowIfCancellationRequested();
            RequiresImportToStart = false;
        }

        public bool RequiresEntireDataAggregation()
        {
            return EntireDataAggregationRequired;
        }

        /// <summary>
        /// Passed to the CommandService as a delegate, so it always reads this collector's settings
        /// instance.
        /// </summary>
        private CollectorSettings GetSettings()
        {
            return this.settings;
        }

        private void OnRouteBuilderException(Exception e)
        {
            if (engineException != null)
                engineException(e);
        }

        private void OnNextTraceStarted(INextTraceStartedEventArgs args)
        {
            args.CollectorID = CollectorId;
            if (nextTraceStarted == null)
                return;
            nextTraceStarted(args);
        }
        #endregion

        #region Nested classes
        /// <summary>
        /// One entry in btu, recording when a range load was requested and the start time it was
        /// loaded from.
        /// </summary>
        public sealed class ComponentEventArgs
        {
            #region Private fields
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private DateTime loadedTo;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private DateTime dateRequested;
            #endregion

            #region Public properties
            public DateTime LoadedTo
            {
                get
                {
                    return this.loadedTo;
                }
                set
                {
                    this.loadedTo = value;
                }
            }

            public DateTime DateRequested
            {
                get
                {
                    return this.dateRequested;
                }
                set
                {
                    this.dateRequested = value;
                }
            }
            #endregion
        }

        /// <summary>
        /// Carries the progress object and the owning collector to the parallel bucket worker.
        /// </summary>
        private sealed class IconOptions
        {
            #region Fields
            internal ProgressInfo progress;

            internal ToolboxStream collector;
            #endregion
        }

        /// <summary>
        /// Per-run state for parallel bucket aggregation; the counters are floats so the progress
        /// fraction can be computed directly.
        /// </summary>
        private sealed class AddinManager
        {
            #region Fields
            internal TimeSpan bucketSize;

            internal int[] hostDbIds;

            internal object progressLock;

            internal float completedOperations;

            internal float totalOperations;

            internal float reportedFraction;

            internal ToolboxStream.IconOptions context;
            #endregion
            
            #region Methods
            /// <summary>
            /// Aggregates one bucket and stores it. Every parallel iteration stops once the
            /// collector is closed or progress is cancelled; a default start is skipped.
            /// </summary>
            internal void AggregateBucket(DateTime bucketStart, ParallelLoopState loopState)
            {
                if (this.context.collector.Status == CollectorStatus.Closed || (this.context.progress != null && this.context.progress.CancelTokenSource.IsCancellationRequested))
                {
                    loopState.Stop();
                    return;
                }
                if (bucketStart == default(DateTime))
                    return;
                // A fresh ConnectionList per bucket keeps parallel iterations from sharing sample
                // storage.
                ConnectionList trappingResults = new ConnectionList();
                DateTime bucketEnd = SolutionConverter.IncreaseConfig(bucketStart, this.bucketSize);
                ArraySegment<ActivityTree> arraySegment = this.context.collector.Session.CloseTextFile(trappingResults, this.context.collector.Hosts, bucketStart, bucketEnd);
                if (arraySegment.Any<ActivityTree>())
                {
                    IEnumerable<ActivityTree> activityTrees = arraySegment;
                    IEnumerable<ActionInvoker> routeDefinitions = activityTrees.GroupBy<ActivityTree, ActionInvoker>(sc => sc.Route).Select<IGrouping<ActionInvoker, ActivityTree>, ActionInvoker>(g => g.Key);
                    // Hosts come from every route seen in the bucket, without duplicates, and each
                    // gets its own aggregate timestamped at the bucket start.
                    IEnumerable<EditorScope> bucketHosts = routeDefinitions.SelectMany<ActionInvoker, EditorScope>(routeDefinition => routeDefinition.Hosts.GetHosts()).Distinct<EditorScope>();
                    List<MenuItemTable> dataPointAggregateList = new List<MenuItemTable>();
                    foreach (EditorScope current in bucketHosts)
                    {
                        MenuItemTable dataPointAggregate = this.context.collector.AggregateTraces(arraySegment, current);
                        dataPointAggregate.Timestamp = bucketStart;
                        dataPointAggregateList.Add(dataPointAggregate);
                    }
                    // Hosts of the session with no data in this bucket are passed to the store as
                    // unprocessed, alongside the aggregates.
                    IEnumerable<int> unprocessedHostIDs = this.hostDbIds.Except<int>(bucketHosts.Select<EditorScope, int>(host => host.DbId));
                    this.context.collector.AggregateRequests.EnableFunction(this.context.collector.Session.DbID, bucketStart, this.bucketSize, dataPointAggregateList.ToArray(), unprocessedHostIDs);
                }
                lock (this.progressLock)
                {
                    // Empty buckets count too. Progress is reported only when the fraction has
                    // grown by at least 1%: with 250 buckets, each adds 0.4%, so a report follows
                    // every third bucket.
                    this.completedOperations = this.completedOperations + 1f;
                    if (this.completedOperations / this.totalOperations - this.reportedFraction >= 0.01f)
                    {
                        this.reportedFraction = this.completedOperations / this.totalOperations;
                        if (this.context.progress != null)
                        {
                            this.context.progress.CompletedOperations = this.completedOperations;
                            this.context.progress.UpdateProgress(this.reportedFraction * 100f, MethodEditor.managerMap);
                        }
                    }
                }
            }
            #endregion
        }
        #endregion
    }
}
