/*
 * Aggregates progress from several ProgressInfo objects into one total, and forwards calls and
 * event subscriptions to a remote controller. ContextCollection keeps a locked list of child
 * progress objects, which RebuildControl registers. Each ProgressChanged on a child recomputes the
 * summed total. When a child reports its operations completed, it is removed; once the list is
 * empty, the total gets SetCurrentOperationCompleted and is replaced by PackageOptions.managerMap.
 * IncreaseConfig must set the total first, because recalculation returns early while it is null.
 * PartitionLoader turns each public member into a DoRemoteFunction or DoRemoteFunctionAsync call
 * named through GetMemberName, and caches collector proxies per ID so that concurrent lookups
 * share one remote call.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NLog;

namespace IxdaRex
{
    /// <summary>
    /// Sums the operation counts of registered child progress objects into TotalProgressInfo. The
    /// ProgressInfos list is also the lock object for the list and for the throttling fields, so
    /// any code touching them must take that same lock.
    /// </summary>
    internal sealed class ContextCollection
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Seldevel.Model.ProgressInfo totalProgressInfo;
        /// <summary>
        /// Fraction last pushed to the total; a new report needs a change of at least 0.01 from
        /// this value.
        /// </summary>
        private float lastReportedFraction;
        /// <summary>
        /// Time value from PluginProvider.IncreaseConfig() at the last report, compared against
        /// reportIntervalTicks to limit how often reports go out.
        /// </summary>
        private long lastReportTicks;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private List<Seldevel.Model.ProgressInfo> progressInfos = new List<Seldevel.Model.ProgressInfo>();
        public ContextCollection()
        {
        }
        /// <summary>
        /// 100 milliseconds in TimeSpan ticks (1,000,000 ticks); reports closer together than this
        /// are dropped even when the fraction has moved.
        /// </summary>
        private static long reportIntervalTicks = TimeSpan.FromMilliseconds(100).Ticks;

        public List<Seldevel.Model.ProgressInfo> ProgressInfos
        {
            get
            {
                return progressInfos;
            }
            private set
            {
                progressInfos = value;
            }
        }
        public Seldevel.Model.ProgressInfo TotalProgressInfo
        {
            get
            {
                return totalProgressInfo;
            }
            private set
            {
                totalProgressInfo = value;
            }
        }
        /// <summary>
        /// True when the current total is not PackageOptions.managerMap, the value the total is
        /// reset to after the last child completes.
        /// </summary>
        public bool get_IncreaseConfig()
        {
            return !(TotalProgressInfo == PackageOptions.managerMap);
        }
        /// <summary>
        /// Sets the aggregate target; call this before children report progress, since
        /// recalculation returns early while the total is null.
        /// </summary>
        public void IncreaseConfig(Seldevel.Model.ProgressInfo progressInfo)
        {
            TotalProgressInfo = progressInfo;
        }

        /// <summary>
        /// Adds the child to the list under the lock. It hooks ProgressChanged through a
        /// TextFileCollection delegate stored on the subscription, so that the same delegate
        /// instance can be removed later, and also hooks CurrentOperationsCompleted. A child passed
        /// twice is added twice and counted twice in the sums.
        /// </summary>
        public void RebuildControl(Seldevel.Model.ProgressInfo progressInfo)
        {
            var subscription = new ProgressSubscription();
            subscription.progressInfo = progressInfo;
            subscription.owner = this;
            lock (ProgressInfos)
            {
                ProgressInfos.Add(subscription.progressInfo);
            }
            subscription.progressHandler = new TextFileCollection(subscription.OnProgressChanged);
            subscription.progressInfo.ProgressChanged += subscription.progressHandler;
            subscription.progressInfo.CurrentOperationsCompleted += subscription.OnOperationsCompleted;
        }
        /// <summary>
        /// Rebuilds the totals from scratch on every change rather than applying deltas, so removed
        /// children drop out of the sums. Example: children at 3 of 10 and 2 of 10 give 5 of 20 and
        /// the text "5 of 20", reported only if the fraction moved by 0.01 or more and the interval
        /// has passed.
        /// </summary>
        private void RecalculateTotalProgress(Seldevel.Model.ProgressInfo changedInfo)
        {
            string progressText = null;
            float fraction = 0;
            lock (ProgressInfos)
            {
                if (TotalProgressInfo == null)
                    return;
                // Counts are reset before summing; without this, each recalculation would add onto
                // the previous totals.
                TotalProgressInfo.TotalOperations = 0;
                TotalProgressInfo.CompletedOperations = 0;
                foreach (var info in ProgressInfos)
                {
                    TotalProgressInfo.TotalOperations += info.TotalOperations;
                    TotalProgressInfo.CompletedOperations += info.CompletedOperations;
                }
                fraction = TotalProgressInfo.CompletedOperations
                / TotalProgressInfo.TotalOperations;
                // Both the 0.01 change threshold and the time interval must be met. A skipped
                // update leaves lastReportedFraction unchanged, so small changes accumulate until
                // they cross the threshold.
                if (Math.Abs(lastReportedFraction - fraction) >= 0.01f)
                {
                    long now = PluginProvider.IncreaseConfig();
                    if (now - lastReportTicks >= reportIntervalTicks)
                    {
                        lastReportTicks = now;
                        lastReportedFraction = fraction;
                        progressText = string.Format("{0} of {1}", TotalProgressInfo.CompletedOperations,
                        TotalProgressInfo.TotalOperations);
                    }
                }
            }
            // progressText is non-null only when both throttling checks passed. The total is
            // updated outside the lock, so UpdateProgress does not run while the list is held;
            // fraction 0.25 is sent as 25.
            if (progressText != null)
            {
                TotalProgressInfo.UpdateProgress(fraction * 100, progressText);
            }
        }

        /// <summary>
        /// Ties one child to its owner so the child's events can update the shared total, and keeps
        /// the handler delegate needed to unsubscribe.
        /// </summary>
        private sealed class ProgressSubscription
        {
            internal Seldevel.Model.ProgressInfo progressInfo;
            internal TextFileCollection progressHandler;
            internal ContextCollection owner;

            public ProgressSubscription()
            {
            }

            /// <summary>
            /// Ignores the event arguments and recomputes the whole total.
            /// </summary>
            internal void OnProgressChanged(Seldevel.Model.IProgressChangedEventArgs args)
            {
                owner.RecalculateTotalProgress(progressInfo);
            }

            /// <summary>
            /// Detaches the child's progress handler, then removes the child and recomputes the
            /// total under the owner's lock. Monitor locks are reentrant, so the nested lock in
            /// RecalculateTotalProgress does not deadlock. When the last child leaves, the total is
            /// captured and reset to PackageOptions.managerMap; otherwise total stays managerMap.
            /// SetCurrentOperationCompleted is then called outside the lock on whichever non-null
            /// value total holds.
            /// </summary>
            internal void OnOperationsCompleted()
            {
                progressInfo.ProgressChanged -= progressHandler;
                Seldevel.Model.ProgressInfo total = PackageOptions.managerMap;
                lock (owner.ProgressInfos)
                {
                    owner.ProgressInfos.Remove(progressInfo);
                    owner.RecalculateTotalProgress(progressInfo);
                    if (owner.ProgressInfos.Count == 0)
                    {
                        total = owner.TotalProgressInfo;
                        owner.TotalProgressInfo = PackageOptions.managerMap;
                    }
                }
                if (total == null)
                    return;
                total.SetCurrentOperationCompleted();
            }
        }
    }
    /// <summary>
    /// Client-side proxy: each member forwards to the remote object through the Remotable base,
    /// passing GetMemberName of the remote member followed by the arguments in order.
    /// </summary>
    public sealed class PartitionLoader : Remoting.Remotable, Seldevel.Controller.IPingServer, IDisposable
    {
        /// <summary>
        /// One completion source per collector ID, shared by every caller asking for that ID;
        /// guarded by locking the dictionary itself.
        /// </summary>
        private Dictionary<string, TaskCompletionSource<Seldevel.Controller.CollectorProxy>> collectorTasks = new Dictionary<string, TaskCompletionSource<Seldevel.Controller.CollectorProxy>>();
        public PartitionLoader(string name, Remoting.IClientTransport transport)
            : base(name, transport)
        {
        }
        /// <summary>
        /// Shared by all instances; Interlocked makes each increment atomic, so concurrent callers
        /// get distinct values, starting at 1.
        /// </summary>
        private static int requestCounter = 0;
        private static int NextRequestId()
        {
            return Interlocked.Increment(ref requestCounter);
        }

        /// <summary>
        /// Subscriptions are not stored locally; adding and removing are forwarded by event name to
        /// the base class.
        /// </summary>
        public event DialogManager AggregationProcessStateChanged
        {
            add
            {
                SubscribeEvent(value, "AggregationProcessStateChanged");
            }
            remove
            {
                UnsubscribeEvent(value, "AggregationProcessStateChanged");
            }
        }

        public event DialogSerializer SessionPersistenceUpdated
        {
            add
            {
                SubscribeEvent(value, "SessionPersistenceUpdated");
            }
            remove
            {
                UnsubscribeEvent(value, "SessionPersistenceUpdated");
            }
        }

        public event TemplateConverter SquadListUpdated
        {
            add
            {
                SubscribeEvent(value, "SquadListUpdated");
            }
            remove
            {
                UnsubscribeEvent(value, "SquadListUpdated");
            }
        }

        public event XmlFileFactory SquadStartedRunning
        {
            add
            {
                SubscribeEvent(value, "SquadStartedRunning");
            }
            remove
            {
                UnsubscribeEvent(value, "SquadStartedRunning");
            }
        }

        public event ProcessDesigner CollectionStatusEvent
        {
            add
            {
                SubscribeEvent(value, "CollectionStatusEvent");
            }
            remove
            {
                UnsubscribeEvent(value, "CollectionStatusEvent");
            }
        }

        public event SelectionManager RouteChangedEvent
        {
            add
            {
                SubscribeEvent(value, "RouteChangedEvent");
            }
            remove
            {
                UnsubscribeEvent(value, "RouteChangedEvent");
            }
        }

        public event ViewContext SettingsChangedEvent
        {
            add
            {
                SubscribeEvent(value, "SettingsChangedEvent");
            }
            remove
            {
                UnsubscribeEvent(value, "SettingsChangedEvent");
            }
        }

        public event WindowSettings SummaryListUpdated
        {
            add
            {
                SubscribeEvent(value, "SummaryListUpdated");
            }
            remove
            {
                UnsubscribeEvent(value, "SummaryListUpdated");
            }
        }


        /// <summary>
        /// Calls the remote side at most once per cached entry. The first caller inserts a
        /// completion source under the lock and makes the remote call outside it, while concurrent
        /// callers for the same ID wait on that source's task. A null ID returns null before the
        /// dictionary is touched, since Dictionary rejects null keys.
        /// </summary>
        public Seldevel.Controller.ICollector GetCollectorByID(string collectorID)
        {
            if (collectorID == null)
            {
                return null;
            }
            TaskCompletionSource<Seldevel.Controller.CollectorProxy> completionSource;
            bool isNew = false;
            lock (collectorTasks)
            {
                if (!collectorTasks.TryGetValue(collectorID, out completionSource))
                {
                    isNew = true;
                    completionSource = new TaskCompletionSource<Seldevel.Controller.CollectorProxy>();
                    collectorTasks.Add(collectorID, completionSource);
                }
            }
            if (isNew)
            {
                try
                {
                    var proxy = DoRemoteFunction<Seldevel.Controller.CollectorProxy>(
                        GetMemberName("GetCollectorByID"), collectorID);
                    completionSource.SetResult(proxy);
                    return proxy;
                }
                catch (Exception ex)
                {
                    // The failure is stored in the source and the entry stays in the dictionary.
                    // Waiting and later callers for this ID get the same exception from GetResult,
                    // unwrapped rather than as an AggregateException, until the entry is removed.
                    completionSource.SetException(ex);
                    throw;
                }
            }
            // GetAwaiter().GetResult() blocks the current thread until the first caller's remote
            // call has finished.
            return completionSource.Task.GetAwaiter().GetResult();
        }
        public string GetCollectorIDBySessionID(string sessionID)
        {
            return DoRemoteFunction<string>(GetMemberName("GetCollectorIDBySessionID"), sessionID);
        }
        /// <summary>
        /// Drops the cached entry once a collector reports Closed, so the next GetCollectorByID for
        /// that ID makes a fresh remote call; other statuses leave the cache as it is.
        /// </summary>
        private void OnCollectorStatusChanged(Seldevel.Controller.ICollectorStatusEventArgs args)
        {
            if (args.NewStatus == Seldevel.Controller.CollectorStatus.Closed)
            {
                lock (collectorTasks)
                {
                    collectorTasks.Remove(args.CollectorID);
                }
            }
        }

        public string CreateNewTrace(string targetDescription, System.Net.IPAddress targetIP, string targetName, string configID, TimeSpan traceInterval, string newSessionID, bool autoStart)
        {
            return DoRemoteFunction<string>(GetMemberName("CreateNewTrace"), targetDescription, targetIP, targetName, configID, traceInterval, newSessionID, autoStart);
        }

        public string LoadSession(string sessionID)
        {
            return DoRemoteFunction<string>(GetMemberName("LoadSession"), sessionID);
        }
        public string DeleteSession(string sessionID)
        {
            return DoRemoteFunction<string>(GetMemberName("DeleteSession"), sessionID);
        }
        public bool ContainsCollectorKey(string collectorID)
        {
            return DoRemoteFunction<bool>(GetMemberName("ContainsCollectorKey"), collectorID);
        }

        public void CloseAdHocsSessions()
        {
            DoRemoteFunction(GetMemberName("CloseAdHocsSessions"));
        }

        public bool IsPersistenceInitialized()
        {
            return DoRemoteFunction<bool>(GetMemberName("IsPersistenceInitialized"));
        }

        /// <summary>
        /// Delegates to the Remotable base; the collectorTasks cache is left as it is.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }

        public Seldevel.Persistence.ISessionSnapshot[] GetAllStoredSessions()
        {
            return DoRemoteFunction<Seldevel.Persistence.ISessionSnapshot[]>(GetMemberName("GetAllStoredSessions"));
        }
        public Seldevel.Persistence.ISessionSnapshot[] GetAllStoredSessionsSlim()
        {
            return DoRemoteFunction<Seldevel.Persistence.ISessionSnapshot[]>(GetMemberName("GetAllStoredSessionsSlim"));
        }

        public bool HasStoredSessions()
        {
            return DoRemoteFunction<bool>(GetMemberName("HasStoredSessions"));
        }
        public bool HasAnyCollectors()
        {
            return DoRemoteFunction<bool>(GetMemberName("HasAnyCollectors"));
        }
        public void ThrowTextException()
        {
            DoRemoteFunction(GetMemberName("ThrowTextException"));
        }

        public int CollectorCount()
        {
            return DoRemoteFunction<int>(GetMemberName("CollectorCount"));
        }

        public int RunningCollectorCount()
        {
            return DoRemoteFunction<int>(GetMemberName("RunningCollectorCount"));
        }

        public string[] GetRunningCollectorsIDs()
        {
            var ids = DoRemoteFunction<string[]>(GetMemberName("GetRunningCollectorsIDs"));
            return ids;
        }
        /// <summary>
        /// The returned proxy is given this object's transport so it can make its own remote calls.
        /// </summary>
        public Seldevel.Model.IProgressInfo CreateProgressInfo()
        {
            var progressInfo = DoRemoteFunction<Seldevel.Model.ProgressInfoProxy>(GetMemberName("CreateProgressInfo"));
            progressInfo.SetTransport(Transport);
            return progressInfo;
        }

        /// <summary>
        /// Awaits the remote call and passes the string result through unchanged.
        /// </summary>
        public async Task<string> LoadPP2(byte[] fileBytes, string machineInfo, string loaderID, int numOfSamples, bool importToDb, string newSessionID, string targetDescription)
        {
            var result = await DoRemoteFunctionAsync<string>(GetMemberName("LoadPP2"), fileBytes, machineInfo,
                loaderID, numOfSamples, importToDb, newSessionID, targetDescription);
            return result;
        }

        /// <summary>
        /// The platform enum is sent as its int value; the task is returned for the caller to
        /// await.
        /// </summary>
        public Task<byte[]> SavePP2(string collectorID, string machineInfo, PcitureResolver platform, string os, string build, int numOfSamples, Seldevel.Licensing.ILicense license)
        {
            return DoRemoteFunctionAsync<byte[]>(GetMemberName("SavePP2"), collectorID, 
                machineInfo, (int)platform, os, build, numOfSamples, license);
        }
        public void SaveCsv(string collectorID, System.IO.Stream csvDataStream, bool wideFormat = false, string dateFormat = "u", FunctionHelper focusRange = null)
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Forwards to the remote member named SetMaxQueryConcurrencyFactor, not to one named after
        /// this method.
        /// </summary>
        public void EnableFunction(int factor)
        {
            DoRemoteFunction(GetMemberName("SetMaxQueryConcurrencyFactor"), factor);
        }

        public Seldevel.Settings.IMetaStuff GetSettingMetaUI(string metaUIType)
        {
            return DoRemoteFunction<Seldevel.Settings.IMetaStuff>(GetMemberName("GetSettingMetaUI"), metaUIType);
        }

        public void SaveMetaSettings(MetaUI.MetaSettings settings)
        {
            DoRemoteFunction(GetMemberName("SaveMetaSettings"), settings);
        }

        public Seldevel.Settings.IBaseConfiguration[] GetConfigurations()
        {
            return DoRemoteFunction<Seldevel.Settings.IBaseConfiguration[]>(GetMemberName("GetConfigurations"));
        }

        public Seldevel.Model.ISummary GetAllTargetsSummary()
        {
            return DoRemoteFunction<Seldevel.Model.ISummary>(GetMemberName("GetAllTargetsSummary"));
        }

        public Seldevel.Model.ISummary CreateNewSummary(string name)
        {
            return DoRemoteFunction<Seldevel.Model.ISummary>(GetMemberName("CreateNewSummary"), name);
        }

        public Seldevel.Model.ISummary CreateNewSummaryAutoNamed()
        {
            return DoRemoteFunction<Seldevel.Model.ISummary>(GetMemberName("CreateNewSummaryAutoNamed"));
        }

        public List<Seldevel.Model.ISummaryDetails> GetAllSummaryDetails()
        {
            return DoRemoteFunction<List<Seldevel.Model.ISummaryDetails>>(GetMemberName("GetAllSummaryDetails"));
        }

        public void DeleteAllSummaries()
        {
            DoRemoteFunction(GetMemberName("DeleteAllSummaries"));
        }

        public Seldevel.Settings.IMetaStuff GetPacketTypeMeta(string genName)
        {
            return DoRemoteFunction<Seldevel.Settings.IMetaStuff>(GetMemberName("GetPacketTypeMeta"), genName);
        }
        public MetaUI.MetaSettings GetNewServerConfig()
        {
            return DoRemoteFunction<MetaUI.MetaSettings>(GetMemberName("GetNewServerConfig"));
        }

        /// <summary>
        /// Returns the remote call's task directly instead of blocking for the result.
        /// </summary>
        public Task<Seldevel.Model.IHostStatDef[]> GetAllHostStatDefs()
        {
            return DoRemoteFunctionAsync<Seldevel.Model.IHostStatDef[]>(GetMemberName("GetAllHostStatDefs"));
        }
        public Seldevel.Persistence.ISquad[] GetAllStoredSquads()
        {
            return DoRemoteFunction<Seldevel.Persistence.ISquad[]>(GetMemberName("GetAllStoredSquads"));
        }
        public Seldevel.Persistence.ISquad GetRunningSquad()
        {
            return DoRemoteFunction<Seldevel.Persistence.ISquad>(GetMemberName("GetRunningSquad"));
        }
        public Seldevel.Persistence.ISquad StartNewSquad(string description)
        {
            return DoRemoteFunction<Seldevel.Persistence.ISquad>(GetMemberName("StartNewSquad"), description);
        }
        public void RenameSquad(string description)
        {
            DoRemoteFunction(GetMemberName("RenameSquad"), description);
        }
        public Seldevel.Controller.OpenSquadResult OpenSquad(string squadGuid)
        {
            return DoRemoteFunction<Seldevel.Controller.OpenSquadResult>(GetMemberName("OpenSquad"), squadGuid);
        }
        public void DeleteSquad(string squadGuid)
        {
            DoRemoteFunction(GetMemberName("DeleteSquad"), squadGuid);
        }
        public void RenameOtherSquad(string squadGuid, string description)
        {
            DoRemoteFunction(GetMemberName("RenameOtherSquad"), squadGuid, description);
        }

        public void DeleteSummary(string summaryUniqueID)
        {
            DoRemoteFunction(GetMemberName("DeleteSummary"), summaryUniqueID);
        }

        public Seldevel.Model.ISummary FindSummaryByUniqueID(string summaryUniqueID)
        {
            return DoRemoteFunction<Seldevel.Model.ISummary>(GetMemberName("FindSummaryByUniqueID"), summaryUniqueID);
        }
        public void IncremementAdHocLoadCycles(int deleteThreshold)
        {
            DoRemoteFunction(GetMemberName("IncremementAdHocLoadCycles"), deleteThreshold);
        }
        public Seldevel.Controller.ICollectorSessionData[] GetCollectorSessionData()
        {
            return DoRemoteFunction<Seldevel.Controller.ICollectorSessionData[]>(GetMemberName("GetCollectorSessionData"));
        }

        public void CloseCollectors()
        {
            DoRemoteFunction(GetMemberName("CloseCollectors"));
        }

        /// <summary>
        /// Closes the collector's own cached proxy first, if there is one, then asks the remote
        /// side to close the collector by ID.
        /// </summary>
        public void CloseCollector(string collectorID)
        {
            //get the proxy:
            Seldevel.Controller.ICollector collectorProxy = null;

            lock (collectorTasks)
            {
                // Only sources that RanToCompletion are searched, so reading Task.Result here
                // neither blocks on a pending lookup nor throws for a failed one. Matching uses
                // each proxy's CollectorId rather than the dictionary key.
                collectorProxy = collectorTasks.Values.Where(x => x.Task.Status == TaskStatus.RanToCompletion).FirstOrDefault(x => x.Task.Result.CollectorId == collectorID)?.Task.Result;
            }
            // GetStatus is a call on the proxy, made after the lock has been released.
            Seldevel.Controller.CollectorStatus? status = collectorProxy?.GetStatus();

            // A missing proxy yields a null status, which is treated as Closed so that the local
            // Close is skipped.
            Seldevel.Controller.CollectorStatus statusValue = status ?? Seldevel.Controller.CollectorStatus.Closed;
            // Close is called only for a collector that is neither Closed nor Closing, so no
            // second close request is sent.
            if (collectorProxy != null && statusValue != Seldevel.Controller.CollectorStatus.Closed && statusValue != Seldevel.Controller.CollectorStatus.Closing)
            {
                collectorProxy.Close();
            }
            // The remote CloseCollector runs in every case, even when no proxy was cached.
            DoRemoteFunction(GetMemberName("CloseCollector"), collectorID);
        }
        public Seldevel.Model.IProgressInfo GetAggregationProcessInfo()
        {
            return DoRemoteFunction<Seldevel.Model.IProgressInfo>(GetMemberName("GetAggregationProcessInfo"));
        }

        public void PauseAllRunningCollectors()
        {
            DoRemoteFunction(GetMemberName("PauseAllRunningCollectors"));
        }

        public Seldevel.Settings.IBaseConfiguration GetConfiguration(string configID)
        {
            return DoRemoteFunction<Seldevel.Settings.IBaseConfiguration>(GetMemberName("GetConfiguration"), configID);
        }

        public string GetDefaultConfigID()
        {
            return DoRemoteFunction<string>(GetMemberName("GetDefaultConfigID"));
        }

        public TimeSpan GetDefaultTraceInterval()
        {
            return DoRemoteFunction<TimeSpan>(GetMemberName("GetDefaultTraceInterval"));
        }

        public void AddHostToSummary(string summaryUniqueID, string collectorID, int hostID)
        {
            DoRemoteFunction(GetMemberName("AddHostToSummary"), summaryUniqueID, collectorID, hostID);
        }
    }
}
