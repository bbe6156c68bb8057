/*
 * Runs the server side of the ping service: it keeps a registry of collectors keyed by collector
 * id, wires each collector's events back to its own public events, and records each collector's
 * state as a session of the currently open squad through the persistence manager. Collectors come
 * from three paths, new traces, sessions loaded from storage and stored sessions opened directly,
 * and all of them go through CreateCollector so that event wiring and registration happen in one
 * place. Summaries belong to the running squad and are kept in a locked list beside a separate
 * all-targets summary. A background loop trims each running collector's old sample sets and unused
 * routes. Closing a squad, and disposing, tears things down in a fixed order: summaries first,
 * then collectors, then the semaphore, and only then any deletion of the squad.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Remoting;
using Seldevel.Settings;
using Seldevel.Controller;
using Seldevel.Persistence;
using Seldevel.Model;
using Seldevel.Licensing;
using Seldevel.ExceptionManagement;

namespace IxdaRex
{
    /// <summary>
    /// Server side implementation of the IPingServer interface.
    /// </summary>
    public sealed partial class FunctionAttribute : RemotableService, IDisposable, IPingServer
    {
        public static int addressHandle;
        public static int idHeader;
        public static int optionsInitialized;

        /// <summary>
        /// Identifier of the base server configuration, refreshed by SaveMetaSettings and used by
        /// CreateCollector when no configuration id is passed.
        /// </summary>
        public string DefaultConfigurationID { get; private set; }

        /// <summary>
        /// Trace interval of the base configuration; CreateCollector falls back to it when the
        /// caller's interval does not pass the StreamTree check.
        /// </summary>
        public TimeSpan DefaultTraceInterval { get; private set; }

        /// <summary>
        /// Persistence manager; null means persistence is off, and IsPersistenceInitialized tests
        /// exactly this. Replace it only through OrderXmlFile(SolutionDesigner) so that its session
        /// events stay subscribed exactly once.
        /// </summary>
        private SolutionDesigner persistence;

        private ConfigType configType;

        /// <summary>
        /// User-created summaries of the running squad; every access except DeleteAllSummaries's
        /// loop locks on this list. The all-targets summary is never stored here.
        /// </summary>
        private List<BitmapManager> summaries;
        /// <summary>
        /// All-targets summary, held apart from the list so that DeleteSummary cannot remove it;
        /// GetAllTargetsSummary creates it on first request.
        /// </summary>
        private BitmapManager allTargetsSummary;
        /// <summary>
        /// Squad that sessions and summaries are saved under; null while no squad is open, and
        /// SaveSquadSession reports an error instead of saving in that state.
        /// </summary>
        private Seldevel.Persistence.ISquad runningSquad;

        public bool IsPersistenceInitialized()
        {
            return persistence != null;
        }

        /// <summary>
        /// Semaphore that CloseDownSquad releases once and then sets to null, so a second
        /// close-down finds nothing to release.
        /// </summary>
        public System.Threading.Semaphore bql;
        /// <summary>
        /// Cancelled by Dispose to end the PruneCollectorData loop.
        /// </summary>
        private CancellationTokenSource cancellationSource;
        /// <summary>
        /// Set by Dispose so that the prune loop's 30-second wait ends at once instead of running
        /// out.
        /// </summary>
        private AutoResetEvent pruneSignal;
        private PcitureResolver pictureResolver;
        private string auxiliaryValue1;
        private string auxiliaryValue2;
        private string auxiliaryValue3;

        /// <summary>
        /// Supplies the current license mode; PruneCollectorData reads it on every pass for each
        /// collector, so it must be set before that loop runs.
        /// </summary>
        public Func<LicenseStatusMode> EffectiveMode { get; set; }

        public event MethodInvoker TraceHopEvent;

        public event XmlFileToken TraceCompleteEvent;

        public event PathSet NextTraceStartedEvent;

        public event ActivityType CollectionStatusEvent;

        public event XmlFileAttribute SettingsChangedEvent;

        public event DialogSet ErrorEvent;

        public event Action<System.Exception> CollectorErrorEvent;

        public event AddinEventArgs RouteChangedEvent;

        public event PageAttribute AuxiliaryEvent;

        public event Action<SymbolSerializer> CollectorCreated;

        public event AssistantEditor SessionPersistenceUpdated;

        public event AspectHelper SquadListUpdated;

        public event DriveQueue SquadStartedRunning;

        public event ConfigTable SummaryListUpdated;

        public SettingStorage SettingStorage { get; private set; }

        public TextFileEditor DnsResolver { get; set; }

        /// <summary>
        /// Fills the system states into a bundle; CreateSupportTicketExceptionBundle calls it
        /// without a null check.
        /// </summary>
        public OutlineHelper SetExceptionBundleSystemStates { get; set; }

        private void OnError(System.Exception a)
        {
            if (ErrorEvent != null)
            {
                ErrorEvent(a);
            }
        }

        private void OnCollectorError(System.Exception a)
        {
            if (CollectorErrorEvent == null)
            {
                return;
            }

            CollectorErrorEvent(a);
        }

        /// <summary>
        /// Raises TraceHopEvent for every hop, and TraceCompleteEvent as well when the hop reports
        /// that its trace finished.
        /// </summary>
        protected void OnTraceHop(ITraceEventArgs a)
        {
            if (TraceHopEvent != null)
            {
                TraceHopEvent(a);
            }

            if (a.TraceComplete && TraceCompleteEvent != null)
            {
                TraceCompleteEvent(a);
            }
        }

        protected void OnNextTraceStarted(INextTraceStartedEventArgs a)
        {
            if (NextTraceStartedEvent != null)
            {
                NextTraceStartedEvent(a);
            }
        }

        protected void OnTraceComplete(ITraceEventArgs a)
        {
            if (TraceCompleteEvent != null)
            {
                TraceCompleteEvent(a);
            }
        }

        /// <summary>
        /// Live collectors keyed by CollectorId. Entries are removed when a collector reports the
        /// Closed status, and by CloseCollectors.
        /// </summary>
        protected ConcurrentDictionary<string, SymbolSerializer> Collectors { get; private set; }

        private ControlEventArgs hostStatDefinitions;

        /// <summary>
        /// Progress trackers keyed by their LoaderID, so fac can find one created by
        /// CreateProgressInfo; Dictionary.Add throws if a LoaderID repeats.
        /// </summary>
        private Dictionary<string, ProgressInfo> progressInfos;
        /// <summary>
        /// Aggregation state, also used as the lock for starting and querying the overall
        /// aggregation progress.
        /// </summary>
        private XmlFileEventArgs aggregationState;

        public event ConnectionToken AggregationProcessStateChanged;

        public ControlEventArgs get_OrderXmlFile()
        {
            return hostStatDefinitions;
        }

        /// <summary>
        /// Background loop that, every 30 seconds until cancellation, trims each running collector:
        /// it picks a prune date from the license mode, drops sample sets before the last
        /// persisted, complete set at or before that date, and then drops persisted routes that no
        /// remaining sample set and no popular route references.
        /// </summary>
        private void PruneCollectorData()
        {
            ViewEditor.fbj(ContextTree.ReplaceRegistry(83213));
            SolutionSite sampleSet = null;
            // The cancellation check comes after the wait as well, so a Dispose during the wait
            // returns before the pass begins.
            while (!cancellationSource.IsCancellationRequested)
            {
                // Wait for the interval or for a cancellation request, whichever comes first.
                bool signaled = pruneSignal.WaitOne(TimeSpan.FromSeconds(30));

                try
                {
                    // A cancellation that arrives during the 30-second wait ends the loop here
                    // without another pass.
                    if (cancellationSource.IsCancellationRequested)
                    {
                        return;
                    }

                    // Iterates a snapshot so that collectors added or removed by other threads
                    // during the pass do not disturb the enumeration.
                    foreach (SymbolSerializer collector in Collectors.Values.ToList())
                    {
                        try
                        {
                            // Only collectors whose status is Running are trimmed; paused or
                            // uninitialized ones keep all their data.
                            if (collector.get_ReplaceRegistry() != Seldevel.Controller.CollectorStatus.Running)
                            {
                                continue;
                            }

                            # region Select DataPruneDate

                            // Starting prune date, derived from UtcNow and a 600-second span
                            // through BuilderSerializer.ReplaceRegistry; the branches below may
                            // replace it.
                            DateTime pruneDate = BuilderSerializer.ReplaceRegistry(DateTime.UtcNow, TimeSpan.FromSeconds(600));

                            // In Free mode the retained history is capped by a count of sample
                            // sets; in any other mode the date comes from the outstanding atm
                            // requests.
                            if (EffectiveMode() == Seldevel.Licensing.LicenseStatusMode.Free)
                            {
                                lock (collector.Entities)
                                {
                                    if (collector.Entities.SampleSets.Count() > 1000)
                                    {
                                        // Keeps the newest 1000 sets: with 1500 sets, the entry at
                                        // position 500 becomes the boundary and is flagged as a
                                        // trace start, because the sets before it are about to go.
                                        SolutionSite startSet = ((XmlFileDictionary<DateTime, SolutionSite>)collector.Entities.SampleSets).get_ToggleEmulator()[collector.Entities.SampleSets.Count() - 1000];

                                        if (!startSet.IsStartTrace)
                                        {
                                            startSet.IsStartTrace = true;
                                        }

                                        pruneDate = ((XmlFileDictionary<DateTime, SolutionSite>)collector.Entities.SampleSets).get_ToggleEmulator()[collector.Entities.SampleSets.Count() - 1000];
                                        // Asks the session to handle the stored data up to the
                                        // boundary, using a date derived from the boundary and a
                                        // one-second span.
                                        collector.Session.AllocateStream(collector.Entities, collector.Hosts, MenuItemHelper.JoinNode(0L), BuilderSerializer.ReplaceRegistry(pruneDate, TimeSpan.FromSeconds(1d)));
                                    }
                                    else if (collector.Entities.SampleSets.Count() > 0)
                                    {
                                        pruneDate = ((XmlFileDictionary<DateTime, SolutionSite>)collector.Entities.SampleSets).get_ToggleEmulator()[0].TraceDatime;
                                    }
                                }

                                // In Free mode the atm list is emptied on every pass, so no
                                // request can hold data back from pruning.
                                lock (collector.atm)
                                {
                                    collector.atm.Clear();
                                }
                            }
                            else
                            {
                                lock (collector.atm)
                                {
                                    // Removes the atm entries for which XmlFile.ReplaceRegistry
                                    // holds for their age against 120 seconds.
                                    int removed = collector.atm.RemoveAll(a => XmlFile.ReplaceRegistry(DateTime.UtcNow - a.DateRequested, TimeSpan.FromSeconds(120d)));

                                    if (collector.atm.Count > 0)
                                    {
                                        // The oldest LoadedTo among the remaining requests becomes
                                        // the prune date, so data still being loaded for any
                                        // request is kept.
                                        pruneDate = collector.atm.Min(a => a.LoadedTo);
                                    }
                                    else
                                    {
                                        pruneDate = BuilderSerializer.ReplaceRegistry(DateTime.UtcNow, TimeSpan.FromSeconds(600));
                                    }
                                }
                            }
                            # endregion

                            lock (collector.Entities)
                            {
                                // Looks up the prune date in the sample sets; a negative result is
                                // the bitwise complement of the insertion point, in the style of
                                // List.BinarySearch.
                                int index = collector.Entities.SampleSets.ToggleEmulator(pruneDate);

                                if (index < 0)
                                {   // look for the next lower time span
                                    // Steps back to the entry before the insertion point: an
                                    // insertion point of 5 gives ~index 5 and index 4.
                                    index = ~index - 1;

                                    if (index == collector.Entities.SampleSets.get_Count())
                                    {
                                        // all nodes are earlier than the sample date
                                        continue;
                                    }
                                }

                                if (index > -1)
                                {
                                    // Walks back from the boundary to the nearest set that has
                                    // been saved (DbId not 0) and is complete, so pruning never
                                    // cuts into unsaved or partial data; the walk stops at
                                    // position 0.
                                    while (index > 0)
                                    {
                                        sampleSet = ((XmlFileDictionary<DateTime, SolutionSite>)collector.Entities.SampleSets).get_ToggleEmulator()[index];

                                        // Stops at the first set, scanning backwards, that is
                                        // already saved and complete.
                                        if (sampleSet.DbId != 0 && sampleSet.IsComplete)
                                        {
                                            break;
                                        }

                                        index--;
                                    }

                                    // remove all earlier SampleSets
                                    collector.Entities.SampleSets.ToggleEmulator(0, index);
                                }

                                // drop any routes that aren't needed for any sample sets
                                lock (collector.RouteBuilder.PopularRoutes)
                                {
                                    // Scans the routes for ones that no remaining sample set and
                                    // no popular route references; the PopularRoutes lock, taken
                                    // while Entities is held, keeps that list steady during the
                                    // check.
                                    foreach (TextFileSerializer route in ActivitySite.ReplaceRegistry<TextFileSerializer>(collector.Entities.Routes.Values))
                                    {
                                        bool inUse = false;

                                        foreach (SolutionSite set in ((XmlFileDictionary<DateTime, SolutionSite>)collector.Entities.SampleSets).get_ToggleEmulator())
                                        {
                                            if (ReferenceEquals(route, set.get_ReplaceRegistry()))
                                            {
                                                inUse = true;
                                                break;
                                            }
                                        }

                                        if (!inUse)
                                        {
                                            foreach (TextFileSerializer popularRoute in collector.RouteBuilder.PopularRoutes)
                                            {
                                                if (ReferenceEquals(route, popularRoute))
                                                {
                                                    inUse = true;
                                                    break;
                                                }
                                            }
                                        }

                                        // An unreferenced route is dropped only if it has a
                                        // database id, so routes not yet saved stay in memory.
                                        if (!inUse)
                                        {
                                            // only delete if was persisted
                                            if (route.DbId == 0)
                                            {
                                                continue;
                                            }

                                            collector.Entities.Routes.ReplaceRegistry(route);
                                        }
                                    }
                                }
                            }
                        }
                        catch (System.Exception ex)
                        {
                            // try next collector
                            OnError(ex);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // keep trying
                    OnError(ex);
                }
            }
        }

        /// <summary>
        /// Creates an exception bundle for a support ticket, with the system states filled in.
        /// </summary>
        /// <returns></returns>
        public Seldevel.ExceptionManagement.ExceptionBundle CreateSupportTicketExceptionBundle()
        {
            // The returned bundle wraps a new EmptySupportException, and
            // SetExceptionBundleSystemStates must be set to fill in its system states.
            EmptySupportException es = new Seldevel.ExceptionManagement.EmptySupportException();
            try
            {
                throw es;
            }
            catch
            {
            }

            Seldevel.ExceptionManagement.ExceptionBundle bundle = new Seldevel.ExceptionManagement.ExceptionBundle(new Seldevel.ExceptionManagement.EmptySupportException());
            SetExceptionBundleSystemStates(bundle);

            return bundle;
        }

        /// <summary>
        /// Swaps the persistence manager: the handlers leave the old manager before the field
        /// changes and join the new one afterwards, so only one manager raises session events.
        /// Passing null only detaches. The handlers can be removed with new delegates because
        /// delegates with the same target and method compare equal.
        /// </summary>
        public void OrderXmlFile(SolutionDesigner persistenceMgr)
        {
            if (persistence != null)
            {
                persistence.remove_JoinNode(new DirectorySerializer(OnSessionPersisted));
                persistence.remove_ExitOptions(new DirectorySerializer(OnSessionDeleted));
            }

            persistence = persistenceMgr;
            if (persistence != null)
            {
                persistence.add_JoinNode(new DirectorySerializer(OnSessionPersisted));
                persistence.add_ExitOptions(new DirectorySerializer(OnSessionDeleted));
            }
        }

        private void OnSessionPersisted(Guid a)
        {
            // Persist and delete notifications from the persistence manager both go out through
            // the single SessionPersistenceUpdated event, told apart by UpdateType.
            RaiseSessionPersistenceUpdated(a, SessionPersistenceUpdateType.NewSessionPersisted);
        }

        private void OnSessionDeleted(Guid a)
        {
            RaiseSessionPersistenceUpdated(a, SessionPersistenceUpdateType.SessionDeleted);
        }

        private void RaiseSessionPersistenceUpdated(Guid a, SessionPersistenceUpdateType b)
        {
            if (SessionPersistenceUpdated != null)
            {
                // The Guid is sent as a string so that subscribers get the same form as the other
                // session-id APIs.
                SessionPersistenceUpdated(new SessionPersistenceUpdateArgs() { UpdateType = b, SessionID = a.ToString() });
            }
        }

        #region IPingServer Implementation

        #region General Server Methods

        /// <summary>
        /// Gets the custom data folder.
        /// </summary>
        /// <returns>System.String.</returns>
        public string GetCustomDataFolder()
        {
            return SettingStorage.GetServerSettings().DatabaseFolder;
        }

        /// <summary>
        /// Gets the configuration.
        /// </summary>
        /// <param name="configID">The configuration unique identifier.</param>
        /// <returns>IBaseConfiguration.</returns>
        public IBaseConfiguration GetConfiguration(string configID)
        {
            // An empty id is treated as null, which is the value SaveMetaSettings passes to get
            // the base configuration.
            if (configID == string.Empty)
            {
                configID = null;
            }
            Seldevel.Settings.ServerConfiguration config = SettingStorage.GetServerConfiguration(configID);
            return config;
        }

        /// <summary>
        /// Gets the default configuration unique identifier.
        /// </summary>
        /// <returns>System.String.</returns>
        public string GetDefaultConfigID()
        {
            return DefaultConfigurationID;
        }

        /// <summary>
        /// Gets the default trace interval.
        /// </summary>
        /// <returns>System.TimeSpan.</returns>
        public TimeSpan GetDefaultTraceInterval()
        {
            return DefaultTraceInterval;
        }

        #endregion

        #region Collector Methods

        /// <summary>
        /// Creates a new collector for the configuration ID specified and registers it.
        /// </summary>
        /// <param name="configID">The configuration unique identifier.</param>
        /// <param name="traceInterval">The trace interval.  Leave at default to use the default trace interval.</param>
        /// <param name="newSessionID">The session ID to use, if any.</param>
        /// <returns>The new collector.</returns>
        private SymbolSerializer CreateCollector(string configID = null, TimeSpan traceInterval = default(TimeSpan), string newSessionID = null)
        {
            // Every collector is built through this method, so all collectors get the same event
            // wiring, and CloseAndDetachCollector undoes that wiring.
            SymbolSerializer collector = new SymbolSerializer(this, configType, base.Transport, newSessionID);
            // Keeps the caller's interval when StreamTree.ReplaceRegistry holds for it against
            // default(TimeSpan), and uses DefaultTraceInterval otherwise.
            collector.set_ReplaceRegistry(StreamTree.ReplaceRegistry(traceInterval, default(TimeSpan)) ? traceInterval : DefaultTraceInterval);
            collector.SetConfiguration(configID ?? DefaultConfigurationID);

            // Status changes go to OrderXmlFile(ICollectorStatusEventArgs), which removes closed
            // collectors and saves the squad session for every other status.
            collector.add_StatusChanged(new ActivityType(OrderXmlFile));
            collector.add_TraceHopEvent(new MethodInvoker(OnTraceHop));
            collector.add_ReplaceRegistry(new PathSet(OnNextTraceStarted));
            collector.add_ReplaceRegistry(new XmlFileToken(OnTraceComplete));
            collector.add_ReplaceRegistry(new DialogSet(OnError));
            collector.add_ReplaceRegistry(new Action<System.Exception>(OnCollectorError));
            // A change of configuration or trace interval saves the collector's squad session
            // again, so the stored row follows the live settings.
            collector.add_ConfigurationChanged(new MenuItemSerializer(OnCollectorConfigurationChanged));
            collector.add_TraceIntervalChanged(new ToolboxManager(OnCollectorTraceIntervalChanged));

            // If the id is already present, TryAdd keeps the existing entry and returns false; the
            // new collector is still announced and returned either way.
            bool added = Collectors.TryAdd(collector.CollectorId, collector);

            if (CollectorCreated != null)
            {
                CollectorCreated(collector);
            }

            return collector;
        }

        private void OnCollectorConfigurationChanged(IConfigurationChangedArgs a)
        {
            // Finds the collector by id and saves its current configuration, interval and running
            // state into the squad.
            SaveSquadSession(RebuildDatabase(a.CollectorID));
        }

        private void OnCollectorTraceIntervalChanged(ITraceIntervalChangedArgs a)
        {
            SaveSquadSession(RebuildDatabase(a.CollectorID));
        }

        /// <summary>
        /// Determines whether this instance has any collectors.
        /// </summary>
        /// <returns><c>true</c> if this instance has any collectors; otherwise, <c>false</c>.</returns>
        public bool HasAnyCollectors()
        {
            ConcurrentDictionary<string, SymbolSerializer> tmp = Collectors;
            // Count is null when Collectors is null, and the lifted comparison null > 0 is false,
            // so the result is false in that case.
            int? count = tmp?.Count;
            return count > 0;
        }

        public void ThrowTextException()
        {
            try
            {
                // The exception is thrown and caught so that it reaches ErrorEvent carrying a
                // stack trace; ErrorEvent is invoked directly, so it must have a subscriber.
                throw new System.Exception(ContextTree.ReplaceRegistry(83252));
            }
            catch (System.Exception ex)
            {
                ErrorEvent(ex);
            }
        }

        /// <summary>
        /// Gets the collector count.
        /// </summary>
        /// <returns>System.Int32.</returns>
        public int CollectorCount()
        {
            return Collectors != null ? Collectors.Count : 0;
        }

        /// <summary>
        /// Gets the running collector count.
        /// </summary>
        /// <returns>System.Int32.</returns>
        public int RunningCollectorCount()
        {
            var tmp = Collectors;
            // Counts only non-null entries whose IsRunning is true; a null Collectors gives 0.
            int? running = tmp?.Count(a => a.Value?.IsRunning ?? false);
            return running.HasValue ? running.Value : 0;
        }

        /// <summary>
        /// Stores one row per collector under the running squad, holding its configuration id
        /// (Guid.Empty when unset), its trace interval in whole milliseconds (2.5 s gives 2500) and
        /// 1 or 0 for running. Without a running squad it reports through ErrorEvent, which must
        /// then have a subscriber.
        /// </summary>
        private void SaveSquadSession(SymbolSerializer a)
        {
            if (runningSquad == null)
            {
                // trace received but not assigned to a persistence squad
                ErrorEvent(new System.Exception(ContextTree.ReplaceRegistry(83309)));
                return;
            }

            SquadSession session = new SquadSession()
            {
                ConfigID = a.ConfigurationID ?? Guid.Empty.ToString(),
                TraceInterval = (int)a.GetTraceInterval().TotalMilliseconds,
                SquadDbId = runningSquad.DbId,
                SessionID = a.SessionID,

                RunningState = a.get_ReplaceRegistry() == Seldevel.Controller.CollectorStatus.Running ? 1 : 0
            };

            // Requires persistence to be set, as runningSquad only exists once a squad has been
            // opened through storage.
            persistence.get_SquadStorage().BuildDomain(session);
        }

        /// <summary>
        /// Gets the collector by collector unique identifier.
        /// </summary>
        /// <param name="collectorID">The collector unique identifier.</param>
        /// <returns>ICollector.</returns>
        public Seldevel.Controller.ICollector GetCollectorByID(string collectorID)
        {
            // Only null is rejected here; ConcurrentDictionary.TryGetValue throws on a null key,
            // while an empty string simply finds nothing.
            if (collectorID == null) // specifically, no empty string accepted here
            {
                return null;
            }
            return RebuildDatabase(collectorID);
        }

        /// <summary>
        /// Gets the collector ID by a session ID.
        /// </summary>
        /// <param name="sessionID">The session ID.</param>
        /// <returns>System.String.</returns>
        public string GetCollectorIDBySessionID(string sessionID)
        {
            // Guid.Parse throws on a null or malformed session id; a valid id with no matching
            // live collector gives null.
            SymbolSerializer collector = ezz(Guid.Parse(sessionID));
            return collector == null ? null : collector.CollectorId;
        }

        /// <summary>
        /// Gets the collector by session ID.
        /// </summary>
        /// <param name="sessionID">The session ID.</param>
        /// <returns>ICollector.</returns>
        public SymbolSerializer OrderXmlFile(string sessionID)
        {
            // Returns the live collector whose session Guid equals the parsed id, or null; it
            // throws like Guid.Parse for malformed input.
            return ezz(Guid.Parse(sessionID));
        }

        /// <summary>
        /// Order matters here: a stored session with the same id is deleted first, which also
        /// closes any live collector using it, then the collector is created, given a persistence
        /// session when persistence is on, bound to its target, saved to the squad, added to the
        /// all-targets summary and started if asked. Returns the new CollectorId.
        /// </summary>
        public string CreateNewTrace(string targetDescription, IPAddress targetIP, string targetHostname, string configID, TimeSpan traceInterval, string newSessionID, bool autoStart)
        {
            if (!string.IsNullOrEmpty(newSessionID))
            {
                // a session with the same ID is about to be created again, so the stored one is removed first.
                if (IsPersistenceInitialized())
                {
                    // DeleteSession throws when persistence is off, which is why this call sits
                    // behind the check.
                    string deleted = DeleteSession(newSessionID);
                }
            }

            // Passing the caller's session id lets a deleted session be created again under the
            // same id.
            SymbolSerializer collector = CreateCollector(configID, traceInterval, newSessionID);
            collector.Session.set_OriginalTarget(targetDescription);

            // setup persistence
            PcitureProvider persistSession = null;

            if (IsPersistenceInitialized())
            {
                // get/create a session
                persistSession = persistence.IncreaseQueue(collector.ReplaceRegistry(), targetDescription);
                persistSession.set_OriginalTarget(targetDescription);

                // load persistence settings
                SessionPersistenceMode persistenceMode = SettingStorage.GetServerSettings().AdHocSettings.StartNewSessionsAdHocMode
                    ? SessionPersistenceMode.AdHoc
                    : SessionPersistenceMode.Full;

                persistSession.ReduceAction(persistenceMode);

                DynamicDnsMode dynamicDnsMode = (DynamicDnsMode)SettingStorage.GetServerSettings().DynamicDnsSettings.UpdateMode;
                persistSession.RebuildAction(dynamicDnsMode);

                // Ties the collector to the manager's aggregate sample requests, the same source
                // LoadSessionCollector checks for a pending aggregation.
                collector.AggregateRequests = persistence.get_AggregateSampleRequests();
            }

            // assign session to collector
            collector.ReplaceRegistry(persistSession);
            collector.ReplaceRegistry(targetDescription, targetIP, targetHostname);

            SaveSquadSession(collector);

            // add the target to the all targets summary, if one is loaded
            if (allTargetsSummary != null)
            {
                // The new target joins the all-targets summary only if that summary has already
                // been created; it is not created for this.
                allTargetsSummary.ExitOptions(collector, collector.TargetHost, 0);
            }

            if (autoStart)
            {
                CollectorStatus status = collector.Start();
            }

            return collector.CollectorId;
        }

        public string LoadSession(string sessionID)
        {
            SymbolSerializer collector = LoadSessionCollector(sessionID, true);
            return collector == null ? null : collector.CollectorId;
        }

        /// <summary>
        /// Opens a stored session through HideOptions with true and wraps it in a new collector.
        /// Unlike LoadSessionCollector, it does not check for a live collector, save to the squad
        /// or start aggregation, and it throws on a malformed id instead of returning null.
        /// </summary>
        private SymbolSerializer OpenStoredSession(string sessionID)
        {
            if (!IsPersistenceInitialized())
            {
                throw new System.Exception(ContextTree.ReplaceRegistry(83410));
            }

            if (!Guid.TryParse(sessionID, out Guid sessionPersistenceGuid))
            {
                throw new System.Exception(ContextTree.ReplaceRegistry(83535));
            }

            PcitureProvider session = persistence.HideOptions(sessionPersistenceGuid, true);
            if (session != null)
            {
                SymbolSerializer collector = CreateCollector(null, default(TimeSpan), null);
                collector.JoinNode(session);
                return collector;
            }

            return null;
        }

        /// <summary>
        /// Returns the live collector already using this session if there is one, so loading twice
        /// does not duplicate it; otherwise it builds a collector from storage, optionally saves it
        /// to the squad, and either resumes a pending aggregation or starts a full one. A malformed
        /// id or an unknown session gives null.
        /// </summary>
        private SymbolSerializer LoadSessionCollector(string sessionID, bool save = true)
        {
            if (!IsPersistenceInitialized())
            {
                throw new System.Exception(ContextTree.ReplaceRegistry(83410));
            }

            // check to see if this session is already running
            if (Guid.TryParse(sessionID, out Guid sessionPersistenceGuid))
            {
                foreach (KeyValuePair<string, SymbolSerializer> collector in Collectors)
                {
                    // Compares the session ids as strings, so only the exact same text matches.
                    if (collector.Value.SessionID == sessionID)
                    {
                        return collector.Value;
                    }
                }

                // check DB.
                PcitureProvider session = persistence.HideOptions(sessionPersistenceGuid, false);
                if (session != null)
                {
                    SymbolSerializer loaded = CreateCollector(null, default(TimeSpan), null);
                    loaded.AggregateRequests = persistence.get_AggregateSampleRequests();
                    loaded.JoinNode(session);

                    if (save)
                    {
                        SaveSquadSession(loaded);
                    }

                    // A pending aggregation entry for this session's database id is given back to
                    // the collector; without one, the whole aggregation is run again in the
                    // background.
                    LineToken routeEntry = persistence.get_AggregateSampleRequests().ExitOptions(loaded.Session.get_DbID());
                    if (routeEntry != null)
                    {
                        loaded.ReplaceRegistry(routeEntry);
                    }
                    else
                    {
                        StartDataAggregation(loaded);
                    }

                    // add the target to the all targets summary, if one is loaded
                    if (allTargetsSummary != null)
                    {
                        allTargetsSummary.ExitOptions(loaded, loaded.TargetHost, 0);
                    }

                    return loaded;
                }
            }

            // not found.
            return null;
        }

        /// <summary>
        /// Handles collector status changes: a closed collector is looked up before it is removed,
        /// so its SessionID is still known when its squad bookmark is cleared; any other status
        /// saves the squad session again. The event is raised again for subscribers in both cases.
        /// </summary>
        public void OrderXmlFile(ICollectorStatusEventArgs a)
        {
            if (a.NewStatus == Seldevel.Controller.CollectorStatus.Closed)
            {
                // remove the collector from our internal list
                SymbolSerializer collector = RebuildDatabase(a.CollectorID);
                SymbolSerializer removed;
                bool wasRemoved = Collectors.TryRemove(a.CollectorID, out removed);

                if (runningSquad != null && collector != null)
                {
                    persistence.get_SquadStorage().HideBookmark(collector.SessionID, runningSquad.DbId);
                }
            }
            else
            {
                SymbolSerializer collector = RebuildDatabase(a.CollectorID);

                // save to squad
                SaveSquadSession(collector);
            }

            if (CollectionStatusEvent != null)
            {
                CollectionStatusEvent(a);
            }
        }

        /// <summary>
        /// collectorID must name a registered collector; the stream, format flag, date format and
        /// focus range are passed to the collector unchanged.
        /// </summary>
        public void SaveCsv(string collectorID, System.IO.Stream csvDataStream, bool wideFormat = false, string dateFormat = "u", 
            OutlineSite focusRange = null)
        {
            SymbolSerializer collector = RebuildDatabase(collectorID);
            collector.ReplaceRegistry(csvDataStream, wideFormat, dateFormat, focusRange);
        }

        public IProgressInfo CreateProgressInfo()
        {
            // Registering by LoaderID lets a caller find this tracker again later through fac.
            ProgressInfo progressInfo = new ProgressInfo(base.Transport);
            progressInfos.Add(progressInfo.LoaderID, progressInfo);

            return progressInfo;
        }

        /// <summary>
        /// Returns null when no tracker has this LoaderID.
        /// </summary>
        public ProgressInfo fac(string loaderID)
        {
            ProgressInfo progressInfo = null;
            bool found = progressInfos.TryGetValue(loaderID, out progressInfo);
            return progressInfo;
        }

        /// <summary>
        /// Accepts every sample, whatever the arguments.
        /// </summary>
        private bool IsSampleAccepted(uint b, bool c)
        {
            return true;
        }

        /// <summary>
        /// Linear scan comparing each collector's session Guid; the first match is returned, and
        /// null when none matches.
        /// </summary>
        public SymbolSerializer ezz(Guid sessionGuid)
        {
            foreach (KeyValuePair<string, SymbolSerializer> collector in Collectors)
            {
                if (collector.Value.ReplaceRegistry().Equals(sessionGuid))
                {
                    return collector.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null for an unknown id; a null id throws, as ConcurrentDictionary does for null
        /// keys.
        /// </summary>
        public SymbolSerializer RebuildDatabase(string collectorID)
        {
            SymbolSerializer collector;
            bool found = Collectors.TryGetValue(collectorID, out collector);
            return collector;
        }

        public bool ContainsCollectorKey(string collectorID)
        {
            return Collectors.ContainsKey(collectorID);
        }

        /// <summary>
        /// Only closes the collector and leaves it in Collectors; removal happens in
        /// OrderXmlFile(ICollectorStatusEventArgs) when a Closed status is reported. A missing id
        /// is ignored unless throwIfMissing is set.
        /// </summary>
        protected void CloseCollectorByID(string collectorID, bool throwIfMissing = false)
        {
            if (Collectors.ContainsKey(collectorID))
            {
                SymbolSerializer collector = Collectors[collectorID];
                CollectorStatus status = collector.Close();
            }
            else if (throwIfMissing)
            {
                throw new System.Exception(ContextTree.ReplaceRegistry(83578));
            }
        }

        #endregion

        #region Persistence Methods

        public Seldevel.Persistence.ISessionSnapshot[] GetAllStoredSessions()
        {
            return OrderXmlFile(false);
        }

        public Seldevel.Persistence.ISessionSnapshot[] GetAllStoredSessionsSlim()
        {
            return OrderXmlFile(true);
        }

        /// <summary>
        /// Forwards to the persistence manager without checking it, so persistence must be set.
        /// </summary>
        public bool HasStoredSessions()
        {
            return persistence.RebuildDatabase();
        }

        /// <summary>
        /// Throws when persistence is off; otherwise passes the threshold to the persistence
        /// manager.
        /// </summary>
        public void IncremementAdHocLoadCycles(int deleteThreshold)
        {
            if (!IsPersistenceInitialized())
            {
                throw new System.Exception(ContextTree.ReplaceRegistry(83625));
            }

            persistence.ConnectToolbox(deleteThreshold);
        }

        #endregion
        
        public void BuildDomain()
        {
            configType.OrderXmlFile();
        }

        /// <summary>
        /// Returns every collector whose status is anything but Uninitialized.
        /// </summary>
        public Seldevel.Controller.ICollector[] ezv()
        {
            var tmp = new List<Seldevel.Controller.ICollector>();

            foreach (KeyValuePair<string, SymbolSerializer> collector in Collectors)
            {
                SymbolSerializer b = collector.Value;
                if (b.get_ReplaceRegistry() == Seldevel.Controller.CollectorStatus.Uninitialized)
                {
                    continue;
                }
                tmp.Add(b);
            }

            return tmp.ToArray();
        }

        public void PauseAllRunningCollectors()
        {
            // Pauses from a snapshot, so status handlers that change Collectors during the loop
            // cannot break the enumeration.
            foreach (SymbolSerializer collector in Collectors.Values.ToList())
            {
                if (collector != null)
                {
                    if (collector.get_ReplaceRegistry() == Seldevel.Controller.CollectorStatus.Running)
                    {
                        CollectorStatus status = collector.Pause();
                    }
                }
            }
        }

        public String[] GetRunningCollectorsIDs()
        {
            // Any status except Uninitialized counts here, so a paused collector's id is included
            // too.
            return Collectors.Values.Where(a => a.get_ReplaceRegistry() != Seldevel.Controller.CollectorStatus.Uninitialized).Select(b => b.CollectorId).ToArray();
        }

        public async Task<string> DeleteSessionAsync(string sessionID)
        {
            string tmp = null;
            // Runs the synchronous delete on the thread pool; exceptions from DeleteSession
            // surface when the task is awaited.
            await Task.Run(() => tmp = DeleteSession(sessionID));

            return tmp;
        }

        /// <summary>
        /// Closes any live collector using the session before asking persistence to delete it, so a
        /// running trace does not keep writing to a deleted session. Returns whatever the
        /// persistence manager's delete returns.
        /// </summary>
        public string DeleteSession(string sessionID)
        {
            if (!IsPersistenceInitialized())
            {
                throw new System.Exception(ContextTree.ReplaceRegistry(83736));
            }
            
            // if this session is running, then shut it down
            SymbolSerializer collector = Collectors.Values.FirstOrDefault(a => a.SessionID == sessionID);
            if (collector != null)
            {
                CloseCollectorByID(collector.CollectorId, false);
            }

            return persistence.PrintEmulator(sessionID);
        }

        public Seldevel.Settings.IMetaStuff GetSettingMetaUI(string metaUIType)
        {
            if (SettingStorage != null)
            {
                Seldevel.Settings.IMetaStuff tmp = SettingStorage.GetServerMetaStuff(metaUIType);
                return tmp;
            }

            return null;
        }

        public void SaveMetaSettings(MetaUI.MetaSettings settings)
        {
            // Builds fresh server settings from the edited meta settings and saves them, then
            // reloads the base configuration so the default id and interval follow the saved
            // values.
            Seldevel.Settings.ServerSettings serverSettings = new Seldevel.Settings.ServerSettings();
            settings.Save(serverSettings);

            SettingStorage.SaveServerSettings(serverSettings);

            Seldevel.Settings.ServerConfiguration baseConfig = SettingStorage.GetServerConfiguration(null);
            DefaultConfigurationID = baseConfig.ID;
            DefaultTraceInterval = baseConfig.Engine.TraceInterval;

            // propagate any trace interval changes
            foreach (KeyValuePair<string, SymbolSerializer> collector in Collectors)
            {
                // Applying each collector's own configuration again makes it pick up changed
                // values such as the trace interval.
                collector.Value.SetConfiguration(collector.Value.ConfigurationID);
            }

            if (SettingsChangedEvent != null)
            {
                SettingsChangedEventArgs args = new SettingsChangedEventArgs();
                SettingsChangedEvent(args);
            }
        }

        /// <summary>
        /// Gets the registered defined configurations.
        /// </summary>
        /// <returns>Seldevel.Settings.IBaseConfiguration[].</returns>
        public Seldevel.Settings.IBaseConfiguration[] GetConfigurations()
        {
            Seldevel.Settings.IBaseConfiguration[] configurations = SettingStorage.GetServerConfigurations();
            return configurations;
        }

        /// <summary>
        /// Gets the configuration by guid.
        /// </summary>
        /// <param name="guid">The guid.</param>
        /// <returns>Seldevel.Settings.ServerConfiguration.</returns>
        public Seldevel.Settings.ServerConfiguration fad(string guid)
        {
            Seldevel.Settings.ServerConfiguration configuration = SettingStorage.GetServerConfiguration(guid);
            return configuration;
        }

        #region PacketGen

        public void OrderXmlFile(params Seldevel.PacketGenerator.PacketGenInfo[] packetGenServices)
        {
            foreach (Seldevel.PacketGenerator.PacketGenInfo service in packetGenServices)
            {
                // Adds to ConfigType.blj, a static collection shared by every instance, so the
                // registrations are not tied to this server object.
                ConfigType.blj.Add(service);
            }
        }

        public Seldevel.Settings.IMetaStuff GetPacketTypeMeta(string id)
        {
            // The first registered service with a matching ID wins; an unknown id gives null.
            Seldevel.PacketGenerator.PacketGenInfo service = ConfigType.blj.FirstOrDefault(a => a.ID == id);
            if (service != null)
            {
                return service.GetSettingMeta();
            }

            return null;
        }

        #endregion

        public void DeleteSummary(string summaryUniqueID)
        {
            BitmapManager summary;
            lock (summaries)
            {
                // Single throws when no summary, or more than one, has the id. The all-targets
                // summary is refused, and it is never in this list anyway.
                summary = summaries.Single(tmp => tmp.UniqueID == summaryUniqueID);
                if (summary.IsAllTargets)
                {
                    throw new System.Exception(ContextTree.ReplaceRegistry(83851));
                }

                ((RemotableBase)summary).Dispose();
                bool removed = summaries.Remove(summary);
            }

            // Cascade delete to all Squad's Summaries & Summaries Hosts
            persistence.get_SquadStorage().IncreaseQueue(summary.DbId);

            if (SummaryListUpdated != null)
            {
                SummaryListUpdated();
            }
        }

        public Seldevel.Model.ISummary GetAllTargetsSummary()
        {
            // Creates the all-targets summary on first request, with a new random UniqueID, and
            // keeps it in memory only; this method does not persist it.
            BitmapManager summary = allTargetsSummary;
            if (summary == null)
            {
                BitmapManager newSummary = new BitmapManager(this, true, base.Transport, ContextTree.ReplaceRegistry(83924), Guid.NewGuid().ToString());

                summary = newSummary;
                allTargetsSummary = newSummary;
            }

            return summary;
        }

        public Seldevel.Model.ISummary CreateNewSummaryAutoNamed()
        {
            // The name comes from GetNextSummaryName, so it does not clash with any current
            // summary.
            string description = GetNextSummaryName();

            Seldevel.Model.ISummary summary = CreateNewSummary(description);
            return summary;
        }

        public Seldevel.Model.ISummary CreateNewSummary(string description)
        {
            // Needs a running squad, since the row is stored under runningSquad.DbId.
            SquadSummary squadSummary = new SquadSummary()
            {
                Description = description,
                Guid = Guid.NewGuid(),
                SquadDbId = runningSquad.DbId
            };

            // Saves first so that the stored row's DbId is there to copy into the in-memory
            // summary.
            persistence.get_SquadStorage().ReplaceSolution(squadSummary);

            BitmapManager summary = new BitmapManager(this, false, base.Transport, description, squadSummary.Guid.ToString());
            summary.DbId = squadSummary.DbId;

            lock (summaries)
            {
                summaries.Add(summary);
            }

            // Handlers are attached after the summary joins the list, and CloseDownSquad removes
            // them again.
            summary.add_SummaryChanged(new StoreProvider(OnSummaryChanged));

            summary.add_SummaryRenamed(new GroupProvider(OnSummaryRenamed));

            if (SummaryListUpdated != null)
            {
                SummaryListUpdated();
            }

            return summary;
        }

        /// <summary>
        /// a is the UniqueID of the renamed summary; the new name is read from the summary itself.
        /// First throws if a summary other than all-targets is not in the list.
        /// </summary>
        private void OnSummaryRenamed(string a, string b)
        {
            BitmapManager renamed;
            if (a == allTargetsSummary.UniqueID)
            {
                renamed = allTargetsSummary;
            }
            else
            {
                lock (summaries)
                {
                    renamed = summaries.First(s => s.UniqueID == a);
                }
            }

            // Persist change
            SquadSummary squadSummary = new SquadSummary()
            {
                DbId = renamed.DbId,
                Description = renamed.Name,
                Guid = Guid.Parse(renamed.UniqueID),
                SquadDbId = runningSquad.DbId,
                IsAllTargets = renamed.IsAllTargets
            };
            // Writes the whole row again with the same DbId and Guid, so storage updates the
            // existing row.
            persistence.get_SquadStorage().ReplaceSolution(squadSummary);
        }

        private void OnSummaryChanged(Seldevel.Model.ISummaryChangedEventArgs a)
        {
            // HostAdded saves an entry for the collector's session and host; its DbId is taken
            // from an existing entry for that collector and host, or 0 for a new one. Nothing is
            // saved if the collector is no longer registered.
            if (a.ChangeType == Seldevel.Model.SummaryChangeType.HostAdded)
            {
                Seldevel.Controller.ICollector collector = GetCollectorByID(a.CollectorID);
                if (collector != null)
                {
                    BitmapManager summary;
                    lock (summaries)
                    {
                        // First throws when no summary in the list has this Guid.
                        summary = summaries.First(b => b.UniqueID == a.SummaryGuid);
                    }

                    SquadSummaryEntry squadSummaryEntry = new SquadSummaryEntry()
                    {
                        HostID = a.HostID,
                        SessionID = collector.SessionID,
                        SquadDbId = runningSquad.DbId,
                        SummaryDbId = summary.DbId,
                        DbId = summary.ExitOptions(a.CollectorID, a.HostID)?.DbId ?? 0
                    };
                    persistence.get_SquadStorage().HideOptions(squadSummaryEntry);
                }
            }
            else if (a.ChangeType == Seldevel.Model.SummaryChangeType.HostRemoved)
            {
                BitmapManager summary;
                lock (summaries)
                {
                    summary = summaries.FirstOrDefault(s => s.UniqueID == a.SummaryGuid);
                }

                // HostRemoved deletes the stored entry by summary database id, session and host;
                // if the collector is gone, its session id is unknown and nothing is deleted.
                if (summary != null)
                {
                    // If we are removing the host from the summary, we need to remove it from Persistence too
                    int summaryDbId = summary.DbId;
                    string sessionID = GetCollectorByID(a.CollectorID)?.SessionID ?? string.Empty;
                    if (!string.IsNullOrEmpty(sessionID))
                    {
                        int hostID = a.HostID;

                        persistence.get_SquadStorage().ConnectToolbox(summaryDbId, sessionID, hostID);
                    }
                }
            }
        }

        #region Summary Methods

        /// <summary>
        /// Gets all summaries.
        /// </summary>
        /// <value>All summaries.</value>
        public Seldevel.Model.ISummary[] Summaries
        {
            get
            {
                // Copies the list under its lock, so callers get a snapshot that later changes do
                // not affect.
                Seldevel.Model.ISummary[] result;
                lock (summaries)
                {
                    result = summaries.ToArray();
                }
                return result;
            }
        }

        /// <summary>
        /// Deletes all squad-generated summaries.
        /// </summary>
        public void DeleteAllSummaries()
        {
            List<BitmapManager> tmp;
            lock (summaries)
            {
                tmp = summaries.ToList();
            }

            // Each user summary's stored rows are cascade-deleted before it leaves the list; the
            // all-targets summary is untouched.
            foreach (BitmapManager summary in summaries.ToList())
            {
                // Cascade delete to all Squad's Summaries & Summaries Hosts
                persistence.get_SquadStorage().IncreaseQueue(summary.DbId);

                bool removed = summaries.Remove(summary);
            }

            if (SummaryListUpdated != null)
            {
                SummaryListUpdated();
            }
        }

        public List<Seldevel.Model.ISummaryDetails> GetAllSummaryDetails()
        {
            List<Seldevel.Model.ISummaryDetails> sums = new List<Seldevel.Model.ISummaryDetails>();
            // The all-targets summary always comes first, followed by the user summaries in list
            // order.
            sums.Add(Seldevel.Model.SummaryDetails.FromSummary(allTargetsSummary));

            lock (summaries)
            {
                foreach (BitmapManager sum in summaries)
                {
                    sums.Add(Seldevel.Model.SummaryDetails.FromSummary(sum));
                }
            }

            return sums;
        }

        private string GetNextSummaryName()
        {
            List<Seldevel.Model.ISummaryDetails> details = GetAllSummaryDetails();
            // Starts from the number of summaries, all-targets included, and counts up until the
            // formatted name is unused: all-targets plus two summaries starts at 3 and moves to 4
            // only if the name for 3 already exists.
            int number = Math.Max(1, details.Count);
            while (details.Any(a => a.Name == string.Format(ContextTree.ReplaceRegistry(83947), number)))
            {
                number++;
            }

            return string.Format(ContextTree.ReplaceRegistry(83947), number);
        }

        /// <summary>
        /// Finds the summary by unique identifier.
        /// </summary>
        /// <param name="summaryUniqueID">The summary unique identifier.</param>
        /// <returns>Seldevel.Model.ISummary.</returns>
        public Seldevel.Model.ISummary FindSummaryByUniqueID(string summaryUniqueID)
        {
            // The all-targets summary is checked first, since it is not held in the list.
            if (allTargetsSummary?.UniqueID == summaryUniqueID)
            {
                return allTargetsSummary;
            }

            BitmapManager summary;
            lock (summaries)
            {
                summary = summaries.FirstOrDefault(tmp => tmp.UniqueID == summaryUniqueID);
            }

            return summary;
        }
        #endregion

        #region Configuration Methods

        /// <summary>
        /// Returns an empty/new server configuration Setting.
        /// </summary>
        public MetaUI.MetaSettings GetNewServerConfig()
        {
            Seldevel.Settings.ServerConfiguration config = new Seldevel.Settings.ServerConfiguration();
            var settings = new MetaUI.MetaSettings(config);
            return settings;
        }

        #endregion

        #endregion

        /// <summary>
        /// Closes and detaches every collector from a snapshot, then empties the dictionary so that
        /// no entries remain even if a collector reported no Closed status.
        /// </summary>
        public void CloseCollectors()
        {
            if (Collectors == null)
            {
                return;
            }

            // close all sessions
            foreach (SymbolSerializer collector in Collectors.Values.ToList())
            {
                CloseAndDetachCollector(collector);
            }

            Collectors.Clear();
        }

        /// <summary>
        /// Closes the collector first and then removes the handlers CreateCollector added, so the
        /// close can still report through them. New delegate instances remove the earlier ones
        /// because delegates with the same target and method compare equal. The collector stays in
        /// Collectors until it is removed elsewhere.
        /// </summary>
        private void CloseAndDetachCollector(SymbolSerializer a)
        {
            CollectorStatus status = a.Close();

            a.remove_StatusChanged(new ActivityType(OrderXmlFile));
            a.remove_TraceHopEvent(new MethodInvoker(OnTraceHop));
            a.remove_ReplaceRegistry(new PathSet(OnNextTraceStarted));
            a.remove_ReplaceRegistry(new XmlFileToken(OnTraceComplete));
            a.remove_ReplaceRegistry(new DialogSet(OnError));
            a.remove_ReplaceRegistry(new Action<System.Exception>(OnCollectorError));
            a.remove_ConfigurationChanged(new MenuItemSerializer(OnCollectorConfigurationChanged));
        }

        /// <summary>
        /// Signals and cancels the prune loop first, then closes the squad, which may still delete
        /// through persistence, and disposes persistence last.
        /// </summary>
        public override void Dispose()
        {
            // tell the background threads to stop
            pruneSignal.Set();
            cancellationSource.Cancel();
            CloseDownSquad();
            BuildDomain();

            if (persistence != null)
            {
                persistence.Dispose();
            }
        }

        public Task<IHostStatDef[]> GetAllHostStatDefs()
        {
            // Wraps the current stat definitions in a completed task; nothing runs asynchronously.
            return Task.FromResult<IHostStatDef[]>(get_OrderXmlFile().ReplaceRegistry().Select(a => a).ToArray());
        }

        public Seldevel.Persistence.ISquad[] GetAllStoredSquads()
        {
            if (persistence == null)
            {
                return null;
            }

            // The squad whose Guid matches the running squad is flagged IsCurrentlyRunning on the
            // returned objects; a null persistence gives null instead of an array.
            Seldevel.Persistence.ISquad[] squads = persistence.get_SquadStorage().ReplaceRegistry();
            Seldevel.Persistence.ISquad running = squads.FirstOrDefault(s => s.Guid == runningSquad?.Guid);
            if (running != null)
            {
                running.IsCurrentlyRunning = true;
            }

            return squads;
        }

        public Seldevel.Persistence.ISquad GetRunningSquad()
        {
            return runningSquad;
        }

        public void CloseAdHocsSessions()
        {
            if (Collectors == null)
            {
                return;
            }

            // Only collectors whose persistence mode is AdHoc are closed; fully persisted sessions
            // keep running.
            foreach (SymbolSerializer collector in Collectors.Values.ToList().Where(a => a.GetPersistenceMode() == SessionPersistenceMode.AdHoc))
            {
                CloseAndDetachCollector(collector);
            }
        }

        /// <summary>
        /// Closes the running squad: ad hoc sessions are closed, the squad is marked for deletion
        /// if no collectors remain and it still has its default description, then the summaries are
        /// detached and disposed, the remaining collectors are closed, the semaphore is released,
        /// and the marked squad is deleted last. With no running squad it still runs this teardown.
        /// </summary>
        public void CloseDownSquad()
        {
            CloseAdHocsSessions();

            string squadToDelete = null;
            if (runningSquad != null)
            {
                // The count is read after ad hoc sessions are closed, so a squad left with zero
                // collectors and a default description is deleted.
                int? count = Collectors?.Count;
                if (count == 0 && runningSquad.HasDefaultDescription)
                {
                    // an empty squad with the default name is not kept
                    squadToDelete = runningSquad.Guid.ToString();
                }
            }

            // Cleared before the collectors close, so status changes raised during teardown find
            // no squad to save into.
            runningSquad = null;

            if (allTargetsSummary != null)
            {
                ((RemotableBase)allTargetsSummary).Dispose();
            }

            lock (summaries)
            {
                foreach (BitmapManager summary in summaries)
                {
                    summary.remove_SummaryRenamed(new GroupProvider(OnSummaryRenamed));
                    summary.remove_SummaryChanged(new StoreProvider(OnSummaryChanged));
                    ((RemotableBase)summary).Dispose();
                }

                summaries.Clear();
            }

            CloseCollectors();

            if (bql != null)
            {
                int previousCount = bql.Release();
            }

            bql = null;

            if (!string.IsNullOrEmpty(squadToDelete))
            {
                DeleteSquad(squadToDelete);
            }
        }

        public void RenameSquad(string description)
        {
            // Requires a running squad; the new description is stored straight away and
            // SquadListUpdated is raised.
            runningSquad.Description = description;
            persistence.get_SquadStorage().ExitOptions(runningSquad);

            if (SquadListUpdated != null)
            {
                SquadListUpdated();
            }
        }

        public void RenameOtherSquad(string squadGuid, string description)
        {
            // Changes a stored squad found by Guid; an unknown Guid is ignored, and no list event
            // is raised.
            Seldevel.Persistence.ISquad squad = persistence.get_SquadStorage().RebuildDatabase(squadGuid);
            if (squad != null)
            {
                squad.Description = description;
                persistence.get_SquadStorage().ExitOptions(squad);
            }
        }

        public Seldevel.Persistence.ISquad StartNewSquad(string description)
        {
            // A null description becomes a formatted default name built from the current local
            // time.
            if (description == null)
            {
                description = string.Format(ContextTree.ReplaceRegistry(84007), MenuItemHelper.BuildDomain(DateTime.Now));
            }

            // The current squad is closed before the new one is created, so only one squad is ever
            // running.
            CloseDownSquad();

            Squad squad = new Squad()
            {
                Description = description,
                CreatedTimestamp = DateTime.UtcNow,
                Guid = Guid.NewGuid(),
                IsNewlyCreated = true
            };
            // Saved before the all-targets row so that squad.DbId is set when that row refers to
            // it.
            persistence.get_SquadStorage().ExitOptions(squad);

            SquadSummary allTargets = new SquadSummary()
            {
                Description = ContextTree.ReplaceRegistry(83924),
                Guid = Guid.NewGuid(),
                SquadDbId = squad.DbId,
                IsAllTargets = true
            };
            persistence.get_SquadStorage().ReplaceSolution(allTargets);

            // Opens the new squad through faf with true as its second argument; OpenSquad passes
            // false for the same call.
            OpenSquadResult result = faf(squad.Guid.ToString(), true);

            if (SquadListUpdated != null)
            {
                SquadListUpdated();
            }

            return squad;
        }

        public IProgressInfo GetAggregationProcessInfo()
        {
            // Gives the overall progress only while an aggregation is active and not every
            // operation has completed; otherwise it returns null.
            lock (aggregationState)
            {
                if (aggregationState.get_ReplaceRegistry())
                {
                    ProgressInfo total = aggregationState.TotalProgressInfo;
                    if (total == null || total.CompletedOperations == total.TotalOperations)
                    {
                        return null;
                    }

                    return total;
                }
            }

            return null;
        }

        /// <summary>
        /// Starts a background aggregation for one collector. The first call while none is active
        /// creates the overall tracker and later raises Started = true; the tracker's completion
        /// raises Started = false. Each collector gets its own tracker, which is marked complete
        /// whether the work succeeds, is cancelled or fails.
        /// </summary>
        private void StartDataAggregation(SymbolSerializer collector)
        {
            collector.EntireDataAggregationRequired = true;

            bool started = false;
            lock (aggregationState)
            {
                // Only the call that finds no aggregation active creates the overall tracker, so
                // concurrent calls share one.
                if (!aggregationState.get_ReplaceRegistry())
                {
                    started = true;
                    ProgressInfo totalProgressInfo = (ProgressInfo)CreateProgressInfo();
                    totalProgressInfo.CurrentOperationsCompleted += () =>
                    {
                        if (AggregationProcessStateChanged != null)
                        {
                            AggregationProcessStateChanged(new AggregationProcessState() { Started = false });
                        }
                    };
                    aggregationState.ReplaceRegistry(totalProgressInfo);
                }
            }

            ProgressInfo progressInfo = (ProgressInfo)CreateProgressInfo();
            Task task = Task.Run(() =>
            {
                try
                {
                    collector.ReplaceRegistry(progressInfo);
                    // The flag is cleared only after the aggregation returns normally; after a
                    // cancellation or an error it stays true.
                    collector.EntireDataAggregationRequired = false;
                }
                catch (OperationCanceledException)
                {
                }
                catch (System.Exception ex)
                {
                    ErrorEvent(ex);
                }

                progressInfo.SetCurrentOperationCompleted();
            });

            // The per-collector tracker joins the shared state after the task is queued, outside
            // the lock.
            aggregationState.JoinNode(progressInfo);

            if (started && AggregationProcessStateChanged != null)
            {
                AggregationProcessStateChanged(new AggregationProcessState() { Started = true });
            }
        }

        public OpenSquadResult OpenSquad(string squadGuid)
        {
            return faf(squadGuid, false);
        }

        private bool ResetRunningSquad()
        {
            // Clears the squad before closing it down, so the empty-default-squad deletion in
            // CloseDownSquad is skipped; it always returns false.
            runningSquad = null;
            CloseDownSquad();
            return false;
        }

        public void DeleteSquad(string squadGuid)
        {
            // An unknown Guid deletes nothing, but SquadListUpdated is still raised.
            Seldevel.Persistence.ISquad squad = persistence.get_SquadStorage().RebuildDatabase(squadGuid);
            if (squad != null)
            {
                persistence.get_SquadStorage().JoinNode(squad.DbId);
            }

            if (SquadListUpdated != null)
            {
                SquadListUpdated();
            }
        }

        public void CloseCollector(string collectorID)
        {
            // Looks the collector up by its CollectorId and closes and detaches it; an unknown id
            // is ignored.
            SymbolSerializer collector = Collectors.Values.FirstOrDefault(a => a.CollectorId == collectorID);
            if (collector != null)
            {
                CloseAndDetachCollector(collector);
            }
        }

        public ICollectorSessionData[] GetCollectorSessionData()
        {
            // Pairs each initialized collector's id with its session id; Uninitialized collectors
            // are left out.
            return Collectors.Values
                .Where(a => a.get_ReplaceRegistry() != Seldevel.Controller.CollectorStatus.Uninitialized)
                .Select(a => new CollectorSessionData() { CollectorID = a.CollectorId, SessionID = a.SessionID })
                .Cast<ICollectorSessionData>()
                .ToArray();
        }

        public void AddHostToSummary(string summaryUniqueID, string collectorID, int hostID)
        {
            // An unknown summary id is ignored; FindSummaryByUniqueID also finds the all-targets
            // summary.
            Seldevel.Model.ISummary summary = FindSummaryByUniqueID(summaryUniqueID);
            if (summary != null)
            {
                summary.AddHost(collectorID, hostID);
            }
        }

        public string GetServerVersion()
        {
            return Process.get_ReplaceRegistry().get_ExitOptions();
        }

        public string[] GetDatabaseIntegrity()
        {
            // Passes the persistence manager's integrity results through unchanged; persistence
            // must be set.
            return persistence.BuildDomain();
        }
    }
}
