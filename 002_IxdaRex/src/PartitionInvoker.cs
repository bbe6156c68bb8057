/*
 * Keeps one DeviceLayout row per collector/host pair in a summary, mirrors summary and collector
 * events onto those rows, and refreshes the rows' statistics on a background thread. Event
 * handlers record which rows need new stats in pendingUpdates, or add the full-refresh key, then
 * set updateSignal. StatsUpdateLoop wakes on that signal and calls ConnectBookmark, which fetches
 * stats, updates the shared maximum latency and re-sorts. Row changes go out through ItemChanged;
 * once a render scheduler is registered, they are queued and applied in batches by
 * ProcessItemChanges. ebj must be called once to start the loop, and Dispose cancels the loop and
 * wakes it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using System.Collections.Concurrent;
using System.Linq;
using Seldevel;
using Seldevel.Common;
using Seldevel.Model;
using Seldevel.Controller;
using Seldevel.Settings;
using Seldevel.Licensing;

namespace IxdaRex
{
	public sealed class PartitionInvoker : ActionSite
	{
		public delegate void MethodSerializer(TargetItemChange summaryItemChange);

		public delegate void PageInvoker(Action scheduleActionInRenderQueue);

		public delegate void WindowResolver(TargetItemChange itemChange);

		public event PageSite SortApplied;

		public event PartitionInvoker.WindowResolver ItemChanged;

		public event DiskList SummaryRenamed;

		public event Action<IConfigurationChangedArgs> ConfigurationChanged;

		private string configurationId;

		private CancellationTokenSource cancellation;

		/// <summary>
		/// Rows waiting for a stats refresh, keyed by row UniqueID. An entry under fullRefreshKey
		/// with a null value means every row must be refreshed.
		/// </summary>
		private ConcurrentDictionary<string, DeviceLayout> pendingUpdates;

		/// <summary>
		/// A new GUID string for each instance, used as a sentinel key that is not expected to
		/// match any row's UniqueID.
		/// </summary>
		private string fullRefreshKey;

		/// <summary>
		/// Auto-reset, so several Set calls made before the loop wakes lead to a single pass;
		/// pendingUpdates holds the actual work.
		/// </summary>
		private AutoResetEvent updateSignal;

		private TimeSpan displayedSpan;

		/// <summary>
		/// Largest Info.Maximum across all rows, recomputed in ConnectBookmark and pushed to rows
		/// whenever it changes.
		/// </summary>
		public float dhv;

		private EditorLayout<DeviceLayout> items;

		private ISummary summary;

		private PartitionInvoker.PageInvoker scheduleRender;

		private PartitionInvoker.MethodSerializer applyItemChange;

		/// <summary>
		/// Stays null until the render-scheduler overload of DeployCommand has been called.
		/// </summary>
		private ConcurrentQueue<TargetItemChange> pendingItemChanges;

		private Action itemChangesApplied;

		/// <summary>
		/// Set to 1 through Interlocked while a ProcessItemChanges call is scheduled on the render
		/// queue, and 0 otherwise.
		/// </summary>
		private int processingScheduled;

		private bool started;

		/// <summary>
		/// Pause taken before each wait in StatsUpdateLoop when the view is not following the
		/// latest data; defaults to 50 ms.
		/// </summary>
		public TimeSpan StatUpdateDebounceWait { get; set; }

		public PartitionInvoker(IPingServer pingServer, Action<Action> scheduleAction, ISummary summaryModel, DisplaySettings displaySettings, GeneralSettings generalSettings, TextFileType columns, LicenseStatusMode licenseMode)
			: base(pingServer, displaySettings, generalSettings)
		{
			cancellation = new CancellationTokenSource();
			pendingUpdates = new ConcurrentDictionary<string, DeviceLayout>();
			fullRefreshKey = Guid.NewGuid().ToString();
			updateSignal = new AutoResetEvent(false);
			StatUpdateDebounceWait = TimeSpan.FromMilliseconds(50.0);
			items = new EditorLayout<DeviceLayout>();
			dhj = pingServer;
			summary = summaryModel;
			EffectiveMode = licenseMode;
			configurationId = summary.ConfigurationID;
			ColDefs = columns.dyl();
			DefaultColDefs = columns;
			// Runs after dhj is assigned, because loading the hosts resolves their collectors
			// through it.
			LoadSummaryHosts();
			TgvmCollection = new PluginStack(pingServer, this, true, EffectiveMode);
			// Lets the collection look up a host's hop number from the matching row; see GetHop.
			TgvmCollection.GetTribe = GetHop;
			TgvmCollection.UserError += new TemplateDesigner(base.DeployCommand);
			TgvmCollection.TimeGraphChanged += OnTgvmCollectionChanged;
			summary.TraceHopEvent += OnTraceHop;
			summary.HostNameResolved += OnHostNameResolved;
			summary.SummaryChanged += OnSummaryChanged;
			summary.SummaryRenamed += OnSummaryRenamed;
			summary.CollectorConfigurationChanged += OnCollectorConfigurationChanged;
			summary.CollectorStatusChanged += OnCollectorStatusChanged;
			dhi.FocusChanged += OnViewRangeChanged;
			dhi.ModeChanged += OnRefreshRequested;
			dhi.AutoScrollChanged += OnViewModeChanged;
		}

		public ReadOnlyCollection<DeviceLayout> DeployCommand()
		{
			return items.Read().AsReadOnly();
		}

		public bool HasItems
		{
			get
			{
				// The DirectoryManager.managerMap value does not count as an item, so this is true
				// only if some other row exists.
				return items.Find((DeviceLayout layout) => layout != DirectoryManager.managerMap) != null;
			}
		}

		public bool CloseTextFile()
		{
			return summary.AnyRequireEntireDataAggregation();
		}

		public override string IncreaseConfig()
		{
			return configurationId;
		}

		public override void RebuildControl(string configId)
		{
			configurationId = configId;
			summary.SetConfigID(configId);
		}

		public override TimeSpan CopyResource()
		{
			return displayedSpan;
		}

		public override void EnableFunction(TimeSpan span)
		{
			displayedSpan = span;
		}

		public override PluginStack TgvmCollection { get; protected set; }

		public LicenseStatusMode EffectiveMode { get; private set; }

		public DomainTable CurrentSort { get; private set; }

		public bool CurrentSortAscending { get; private set; }

		public bool IsAllTargets
		{
			get
			{
				return summary.IsAllTargets;
			}
		}

		public string Name
		{
			get
			{
				return (summary == null) ? string.Empty : summary.Name;
			}
			set
			{
				if (summary != null)
				{
					summary.Name = value;
				}
			}
		}

		public string UniqueID
		{
			get
			{
				return summary.UniqueID;
			}
		}

		/// <summary>
		/// Starts the stats loop on a dedicated long-running task. A second call throws, so only
		/// one loop ever reads updateSignal.
		/// </summary>
		public void ebj()
		{
			if (started)
			{
				throw new Exception(BuilderResolver.IncreaseConfig(116353));
			}
			started = true;
			Task task = Task.Factory.StartNew(new Action(StatsUpdateLoop), TaskCreationOptions.LongRunning);
		}

		/// <summary>
		/// One-time registration; a second call throws. From then on, ItemChanged events are queued
		/// and applied on the render queue instead of being handled inline.
		/// </summary>
		public void DeployCommand(PartitionInvoker.PageInvoker renderScheduler, PartitionInvoker.MethodSerializer changeHandler, Action changesApplied)
		{
			if (scheduleRender != null)
			{
				throw new Exception(BuilderResolver.IncreaseConfig(116416));
			}
			scheduleRender = renderScheduler;
			applyItemChange = changeHandler;
			itemChangesApplied = changesApplied;
			pendingItemChanges = new ConcurrentQueue<TargetItemChange>();
			ItemChanged += EnqueueItemChange;
		}

		/// <summary>
		/// A null change does not enqueue anything and only arms scheduling. For example, if three
		/// changes arrive quickly, the first flips processingScheduled from 0 to 1 and schedules
		/// one ProcessItemChanges call, and the other two are only enqueued.
		/// </summary>
		private void EnqueueItemChange(TargetItemChange change)
		{
			if (change != null)
			{
				pendingItemChanges.Enqueue(change);
			}
			if (Interlocked.CompareExchange(ref processingScheduled, 1, 0) == 0)
			{
				scheduleRender(ProcessItemChanges);
			}
		}

		/// <summary>
		/// Returns 0 when the row or its Info is missing, so callers cannot tell a missing row from
		/// hop 0.
		/// </summary>
		private int GetHop(IHost host, string collectorId)
		{
			DeviceLayout deviceLayout = BatchBuildMenuItem(collectorId, host.HostID);
			int? hop;
			if (deviceLayout == null)
			{
				hop = default(int?);
			}
			else
			{
				ActionInfo actionInfo = deviceLayout.Info;
				hop = ((actionInfo == null) ? default(int?) : new int?(actionInfo.Hop));
			}
			int? result = hop;
			if (!result.HasValue)
			{
				return 0;
			}
			return result.Value;
		}

		/// <summary>
		/// Once no view models remain, Fixed mode switches back to Live, and the default mode turns
		/// auto-scroll on, so the view follows incoming data again.
		/// </summary>
		private void OnTgvmCollectionChanged(AspectHelper args)
		{
			if (!TgvmCollection.HasViewModels)
			{
				if (dhi.Mode == AddinFactory.RangeMode.Fixed)
				{
					dhi.Mode = AddinFactory.RangeMode.Live;
				}
				else if (dhi.Mode == default(AddinFactory.RangeMode))
				{
					dhi.AutoScroll = true;
				}
			}
		}

		/// <summary>
		/// Summary entries whose collector cannot be found are skipped. A host that cannot be found
		/// falls back to the collector's target host in GetOrCreateItem.
		/// </summary>
		private void LoadSummaryHosts()
		{
			foreach (ISummaryItem item in summary.Hosts)
			{
				ICollector collectorByID = dhj.GetCollectorByID(item.CollectorID);
				if (collectorByID != null)
				{
					IHost host = collectorByID.GetHost(item.HostID);
					GetOrCreateItem(collectorByID, host);
				}
			}
		}

		private void OnCollectorConfigurationChanged(IConfigurationChangedArgs args)
		{
			// Only rows whose config name really differs are changed, so a repeated event raises
			// no item updates.
			List<DeviceLayout> list = items.FindAll((DeviceLayout layout) => layout.IncreaseConfig == args.CollectorID && layout.Info.ConfigName != args.ConfigurationName);
			foreach (DeviceLayout current in list)
			{
				current.Info.ConfigName = args.ConfigurationName;
				RaiseItemUpdated(current);
			}
			if (ConfigurationChanged == null)
			{
				return;
			}
			ConfigurationChanged(args);
		}

		private void OnCollectorStatusChanged(ICollectorStatusEventArgs args)
		{
			// As with configuration changes, only rows whose status differs are updated and
			// raised.
			List<DeviceLayout> list = items.FindAll((DeviceLayout layout) => layout.IncreaseConfig == args.CollectorID && layout.Info.Status != args.NewStatus);
			foreach (DeviceLayout current in list)
			{
				current.Info.Status = args.NewStatus;
				RaiseItemUpdated(current);
			}
		}

		private void OnSummaryRenamed(string oldName, string newName)
		{
			if (SummaryRenamed == null)
			{
				return;
			}
			SummaryRenamed(oldName, newName);
		}

		private void OnHostNameResolved(IHostNameResolutionArgs args)
		{
			DeviceLayout deviceLayout = BatchBuildMenuItem(args.CollectorID, args.HostID);
			if (deviceLayout != null)
			{
				// Refreshes the row's host details; no stat is passed.
				DeployCommand(deviceLayout, ProjectList.managerMap);
			}
		}

		private void OnSummaryChanged(ISummaryChangedEventArgs args)
		{
			List<DeviceLayout> changed = new List<DeviceLayout>();
			// HostAdded creates or finds the row, and HostRemoved drops matching rows without
			// closing their collectors. Any other change type targets one host when HostID is
			// positive, or every row of the collector when only CollectorID is given.
			if (args.ChangeType == SummaryChangeType.HostAdded)
			{
				DeviceLayout item = GetOrCreateItem(args.CollectorID, args.HostID);
				changed.Add(item);
			}
			else if (args.ChangeType == SummaryChangeType.HostRemoved)
			{
				items.Read().ForEach(layout =>
				{
					if (layout.Host.HostID == args.HostID && layout.IncreaseConfig == args.CollectorID)
					{
						RemoveItem(layout, false);
						changed.Add(layout);
					}
				});
			}
			else if (args.HostID > 0)
			{
				DeviceLayout deviceLayout = items.Find((DeviceLayout layout) => layout.Host.HostID == args.HostID && layout.IncreaseConfig == args.CollectorID);
				if (deviceLayout != null)
				{
					changed.Add(deviceLayout);
				}
			}
			else if (!string.IsNullOrEmpty(args.CollectorID))
			{
				changed = items.FindAll((DeviceLayout layout) => layout.IncreaseConfig == args.CollectorID);
			}
			if (ItemChanged != null)
			{
				foreach (DeviceLayout current in changed)
				{
					// Checked again on each pass, so the loop stops if every handler unsubscribes
					// while changes are still being raised.
					if (ItemChanged == null)
					{
						return;
					}
					ItemChanged(new TargetItemChange { TargetItem = current, Change = args.ChangeType });
				}
			}
		}

		/// <summary>
		/// A cancelled removal is ignored rather than passed to the caller.
		/// </summary>
		public void BatchBuildMenuItem(string sessionId)
		{
			try
			{
				summary.RemoveAllHostsFromSession(sessionId);
			}
			catch (OperationCanceledException)
			{
			}
		}

		/// <summary>
		/// Only the summary entry is removed here. The row itself is dropped in OnSummaryChanged if
		/// the summary then reports HostRemoved.
		/// </summary>
		public void DeployCommand(DeviceLayout item)
		{
			if (item == null)
			{
				return;
			}
			summary.RemoveHost(item.IncreaseConfig, item.Host.HostID);
		}

		/// <summary>
		/// With closeCollector false, the collector keeps running and only the row leaves the list.
		/// </summary>
		private void RemoveItem(DeviceLayout item, bool closeCollector)
		{
			if (closeCollector)
			{
				CollectorStatus collectorStatus = item.Collector.Close();
			}
			items.Remove(item);
		}

		private void OnViewRangeChanged()
		{
			// A full refresh is needed whenever the view is not auto-following: AllData, Fixed, or
			// Live/default mode with auto-scroll off. While auto-following, OnTraceHop queues rows
			// one by one instead.
			if (dhi.Mode == AddinFactory.RangeMode.AllData || dhi.Mode == AddinFactory.RangeMode.Fixed || ((dhi.Mode == default(AddinFactory.RangeMode) || dhi.Mode == AddinFactory.RangeMode.Live) && !dhi.AutoScroll))
			{
				pendingUpdates.TryAdd(fullRefreshKey, null);
				updateSignal.Set();
			}
		}

		private void OnRefreshRequested()
		{
			// Any refresh request always queues a full refresh and wakes the loop.
			bool flag = pendingUpdates.TryAdd(fullRefreshKey, null);
			bool flag2 = updateSignal.Set();
		}

		private void OnViewModeChanged()
		{
			// Turning auto-scroll on triggers a full refresh; turning it off does nothing here.
			if (dhi.AutoScroll)
			{
				pendingUpdates.TryAdd(fullRefreshKey, null);
				bool flag = updateSignal.Set();
			}
		}

		private void OnTraceHop(ITraceEventArgs args)
		{
			DeviceLayout deviceLayout = BatchBuildMenuItem(args.CollectorID, args.HostID);
			if (deviceLayout != null)
			{
				// LatestSampleTime moves to the trace date only when Activator.IncreaseConfig
				// returns true for the current value and that date.
				if (Activator.IncreaseConfig(dhi.LatestSampleTime, args.TraceDate))
				{
					dhi.LatestSampleTime = args.TraceDate;
				}
				// When following the latest data, only this row is queued. In other modes, range
				// changes drive refreshes instead. The event still goes to TgvmCollection in every
				// case.
				if (dhi.IsFollowingLatest)
				{
					bool flag = pendingUpdates.TryAdd(deviceLayout.UniqueID, deviceLayout);
					bool flag2 = updateSignal.Set();
				}
				TgvmCollection.AddTraceEvent(args, true);
			}
		}

		public ICollector DeployCommand(string hostName, string sessionId, IPAddress address, string configurationName, TimeSpan interval, bool startCollecting = true)
		{
			// Creates the trace, then registers its row and summary entry through the
			// collectorId/hostId overload.
			string text = dhj.CreateNewTrace(hostName, address, sessionId, configurationName, interval, null, startCollecting);
			ICollector collectorByID = dhj.GetCollectorByID(text);
			DeviceLayout deviceLayout = DeployCommand(collectorByID.CollectorId, collectorByID.TargetHost.HostID);
			return collectorByID;
		}

		public DeviceLayout DeployCommand(string collectorId, int hostId)
		{
			DeviceLayout deviceLayout = GetOrCreateItem(collectorId, hostId);
			// The host is added to the summary only if a row could be created or found.
			if (deviceLayout != null)
			{
				summary.AddHost(collectorId, hostId);
			}
			return deviceLayout;
		}

		private DeviceLayout GetOrCreateItem(string collectorId, int hostId)
		{
			// Returns DirectoryManager.managerMap when the collector ID is unknown.
			DeviceLayout deviceLayout = DirectoryManager.managerMap;
			ICollector collectorByID = dhj.GetCollectorByID(collectorId);
			if (collectorByID != null)
			{
				IHost host = collectorByID.GetHost(hostId);
				deviceLayout = GetOrCreateItem(collectorByID, host);
			}
			return deviceLayout;
		}

		/// <summary>
		/// Rows match on the collector's SessionID (RebuildControl) and host ID. Returns null for a
		/// null collector, and DirectoryManager.managerMap when neither the given host nor the
		/// target host exists. Throws on an empty collector ID or on host ID 0.
		/// </summary>
		private DeviceLayout GetOrCreateItem(ICollector collector, IHost host)
		{
			DeviceLayout deviceLayout = DirectoryManager.managerMap;
			if (collector == null)
			{
				return null;
			}
			bool isTargetHost = false;
			if (host == null)
			{
				host = collector.TargetHost;
				isTargetHost = true;
			}
			else
			{
				isTargetHost = (collector.TargetHost == host);
			}
			if (host != null)
			{
				if (string.IsNullOrEmpty(collector.CollectorId))
				{
					throw new Exception(BuilderResolver.IncreaseConfig(116491));
				}
				if (host.HostID == 0)
				{
					throw new Exception(BuilderResolver.IncreaseConfig(116586));
				}
				// Set only inside the factory, so the alert handler below is attached once per
				// newly created row and not each time an existing row is found.
				bool created = false;
				IEnumerable<DeviceLayout> enumerable = items.GetOrAdd((DeviceLayout existing) => existing.RebuildControl == collector.SessionID && existing.Host.HostID == host.HostID, () =>
				{
					created = true;
					return new DeviceLayout[]
					{
						new DeviceLayout(host, collector, isTargetHost)
					};
				});
				DeviceLayout layout = enumerable.FirstOrDefault<DeviceLayout>();
				if (created)
				{
					collector.HostHasAlertChanged += alertArgs =>
					{
						if (alertArgs.HostID == host.HostID)
						{
							layout.Info.SetHasAlert(alertArgs.HasAlert);
							RaiseItemUpdated(layout);
						}
					};
				}
				deviceLayout = layout;
				// Moves the shared LatestSampleTime forward to the end of the collector's data
				// when Activator.IncreaseConfig allows it.
				if (Activator.IncreaseConfig(dhi.LatestSampleTime, collector.GetDataTemporals().End))
				{
					dhi.LatestSampleTime = collector.GetDataTemporals().End;
				}
			}
			return deviceLayout;
		}

		public void CloseTextFile(DeviceLayout item)
		{
			CollectorStatus collectorStatus = item.Collector.Start();
		}

		public void BatchBuildMenuItem(DeviceLayout item)
		{
			CollectorStatus collectorStatus = item.Collector.Pause();
		}

		/// <summary>
		/// Closes the collector and removes the host's graphs. The row stays in the list until the
		/// summary drops the host.
		/// </summary>
		public void LoadToolbox(DeviceLayout item)
		{
			item.Collector.Close();
			TgvmCollection.RemoveHost(item.Host);
		}

		public bool DeployCommand(string collectorId)
		{
			return items.Any((DeviceLayout layout) => layout.IncreaseConfig == collectorId);
		}

		/// <summary>
		/// Throws when no row exists for the pair, and never returns null.
		/// </summary>
		public AddinConverter DeployCommand(int hostId, string collectorId)
		{
			DeviceLayout deviceLayout = BatchBuildMenuItem(collectorId, hostId);
			if (deviceLayout != null)
			{
				return ebl(deviceLayout);
			}
			throw new Exception(BuilderResolver.IncreaseConfig(116671));
		}

		public AddinConverter ebo(ICollector collector, IHost host)
		{
			DeviceLayout deviceLayout = BatchBuildMenuItem(collector.CollectorId, host.HostID);
			if (deviceLayout != null)
			{
				return ebl(deviceLayout);
			}
			throw new Exception(BuilderResolver.IncreaseConfig(116671));
		}

		public void ebp(ICollector collector, IHost host)
		{
			DeviceLayout deviceLayout = BatchBuildMenuItem(collector.CollectorId, host.HostID);
			if (deviceLayout != null)
			{
				deviceLayout.Collector.ReResolveDnsName(host.HostID);
			}
		}

		public void DeployCommand(ICollector collector, IHost host, string newName)
		{
			DeviceLayout deviceLayout = BatchBuildMenuItem(collector.CollectorId, host.HostID);
			if (deviceLayout != null)
			{
				deviceLayout.Collector.RenameHost(host.HostID, newName);
			}
		}

		/// <summary>
		/// Gets or creates the graph view model for the row and sets its time bounds to the
		/// collector's current data range, start to end.
		/// </summary>
		public AddinConverter ebl(DeviceLayout item)
		{
			AddinConverter addinConverter = TgvmCollection.GetOrCreateViewModel(item.Host, item.IncreaseConfig);
			IDateTimeRange dataTemporals = addinConverter.Collector.GetDataTemporals();
			addinConverter.MostRecentTime = dataTemporals.End;
			addinConverter.OldestPossibleTime = dataTemporals.Start;
			return addinConverter;
		}

		/// <summary>
		/// Looks up a row by collector ID (IncreaseConfig) and host ID and returns null when none
		/// matches. Throws on an empty ID or host 0. An InvalidOperationException from the lookup
		/// is wrapped with both IDs.
		/// </summary>
		public DeviceLayout BatchBuildMenuItem(string collectorId, int hostId)
		{
			if (string.IsNullOrEmpty(collectorId))
			{
				throw new Exception(BuilderResolver.IncreaseConfig(116702));
			}
			if (hostId == 0)
			{
				throw new Exception(BuilderResolver.IncreaseConfig(116819));
			}
			DeviceLayout result;
			try
			{
				DeviceLayout deviceLayout = items.Find((DeviceLayout layout) => layout.IncreaseConfig == collectorId && layout.Host.HostID == hostId);
				result = deviceLayout;
			}
			catch (InvalidOperationException ex)
			{
				throw new Exception(string.Format(BuilderResolver.IncreaseConfig(116914), collectorId, hostId), ex);
			}
			return result;
		}

		public override void Dispose()
		{
			// Cancel comes before Set, so the woken loop sees cancellation and exits instead of
			// running another refresh.
			cancellation.Cancel();
			updateSignal.Set();
			summary.TraceHopEvent -= new StubResolver(OnTraceHop);
			summary.HostNameResolved -= new ConditionInvoker(OnHostNameResolved);
			summary.SummaryChanged -= new DriveResolver(OnSummaryChanged);
			summary.SummaryRenamed -= new DiskList(OnSummaryRenamed);
			summary.CollectorConfigurationChanged -= new NodeSettings(OnCollectorConfigurationChanged);
			if (pendingItemChanges != null)
			{
				ItemChanged -= new PartitionInvoker.WindowResolver(EnqueueItemChange);
			}
			if (StubFactory.IncreaseConfig(summary) != null)
			{
				summary.Dispose();
			}
			base.Dispose();
		}

		/// <summary>
		/// Forces a full refresh synchronously on the calling thread instead of waiting for the
		/// loop.
		/// </summary>
		public void DisablePlugin()
		{
			bool flag = pendingUpdates.TryAdd(fullRefreshKey, null);
			ConnectBookmark();
		}

		/// <summary>
		/// Drains pendingUpdates: if the full-refresh key is present, every row is taken and the
		/// whole dictionary is cleared; otherwise each entry is removed and collected. For example,
		/// pending {A, B} refreshes A and B, while {A, full-refresh key} refreshes all rows.
		/// </summary>
		public void ConnectBookmark()
		{
			List<DeviceLayout> list = new List<DeviceLayout>();
			foreach (KeyValuePair<string, DeviceLayout> current in pendingUpdates)
			{
				DeviceLayout item;
				if (pendingUpdates.TryRemove(fullRefreshKey, out item))
				{
					list = items.Read();
					pendingUpdates.Clear();
					break;
				}
				if (pendingUpdates.TryRemove(current.Key, out item))
				{
					list.Add(item);
				}
			}
			foreach (DeviceLayout current2 in list)
			{
				// The stats window is the focus range. AllData widens its start to
				// DateTime.MinValue so the whole history is aggregated.
				DateTime changedSince = dhi.FocusStart;
				DateTime now = dhi.FocusEnd;
				int? num = default(int?);
				if (dhi.Mode == AddinFactory.RangeMode.AllData)
				{
					changedSince = DateTime.MinValue;
				}
				// Rows whose collector is closed are skipped.
				if (current2.Collector.GetStatus() != CollectorStatus.Closed)
				{
					IRouteHostStats traceStatsByHostIDs = current2.Collector.GetTraceStatsByHostIDs(new int[]
					{
						current2.Host.HostID
					}, changedSince, now, ColDefs.StatDefs.dyn());
					// Checked after the fetch, which may be slow, so a disposed instance stops
					// before touching any rows.
					if (cancellation.IsCancellationRequested)
					{
						return;
					}
					int? num2;
					if (traceStatsByHostIDs == null)
					{
						num2 = default(int?);
					}
					else
					{
						IRouteHostStat[] stats = traceStatsByHostIDs.Stats;
						if (stats == null)
						{
							num2 = default(int?);
						}
						else
						{
							num2 = new int?(stats.Length);
						}
					}
					num = num2;
					// Stats are applied only when exactly one stat comes back for the single host
					// ID that was requested.
					if (num.GetValueOrDefault() == 1 && num != null)
					{
						traceStatsByHostIDs.SetStatDefs(ColDefs.StatDefs);
						DeployCommand(current2, traceStatsByHostIDs.Stats[0]);
					}
				}
			}
			if (list.Any<DeviceLayout>())
			{
				EditorLayout<DeviceLayout> editorLayout = items;
				// The maximum is taken over all rows, not only the refreshed ones. When it
				// changes, every row gets the new value, and the rows for which SetRouteMaxLatency
				// returns true raise an update.
				float maximum = editorLayout.Max((DeviceLayout layout) => layout.Info.Maximum);
				if (maximum != dhv)
				{
					dhv = maximum;
					items.FindAll((DeviceLayout layout) => layout.Info.SetRouteMaxLatency(dhv)).ForEach(new Action<DeviceLayout>(RaiseItemUpdated));
				}
				// Re-applies the current sort after any refresh, because new stats can change the
				// order.
				SortWindow();
			}
		}

		private void StatsUpdateLoop()
		{
			Thread.CurrentThread.Name = BuilderResolver.IncreaseConfig(117029);
			var manualResetEvent = new ManualResetEvent(false);
			// manualResetEvent is never set, so its timed wait works as a plain sleep. That pause
			// lets a burst of signals collapse into one pass when not following the latest data.
			while (!cancellation.IsCancellationRequested)
			{
				if (StatUpdateDebounceWait.Ticks > 0L && !dhi.IsFollowingLatest)
				{
					bool flag = manualResetEvent.WaitOne(StatUpdateDebounceWait);
				}
				bool flag2 = updateSignal.WaitOne();
				if (cancellation.IsCancellationRequested)
				{
					break;
				}
				ConnectBookmark();
			}
		}

		private void RaiseItemUpdated(DeviceLayout item)
		{
			if (ItemChanged == null)
			{
				return;
			}
			ItemChanged(new TargetItemChange { TargetItem = item, Change = SummaryChangeType.HostUpdated });
		}

		/// <summary>
		/// Host details are refreshed whenever Host is set, and stats only when a stat is given. A
		/// single update is raised only if either of them reports a change.
		/// </summary>
		public void DeployCommand(DeviceLayout item, IRouteHostStat stat)
		{
			bool flag = false;
			bool flag2 = false;
			ActionInfo actionInfo = item.Info;
			if (item.Host != null)
			{
				flag2 = actionInfo.UpdateHost(0, item.Enabled, item.Host);
			}
			if (stat != null)
			{
				flag = actionInfo.UpdateStats(stat);
			}
			if (flag || flag2)
			{
				RaiseItemUpdated(item);
			}
		}

		public void SortWindow()
		{
			if (CurrentSort != null)
			{
				DeployCommand(CurrentSort, CurrentSortAscending);
			}
		}

		/// <summary>
		/// Builds a chain of comparers: the chosen column first, then up to three tie-break
		/// columns, skipping any that are missing or equal to the chosen one, and finally
		/// CollectorHostComparer for a stable final order. SortApplied fires only when items.Sort
		/// returns true.
		/// </summary>
		public void DeployCommand(DomainTable sort, bool ascending)
		{
			CurrentSort = sort;
			CurrentSortAscending = ascending;
			if (CurrentSort != null)
			{
				var tieBreakerColumns = new string[]
				{
					BuilderResolver.IncreaseConfig(4264),
					BuilderResolver.IncreaseConfig(52701),
					BuilderResolver.IncreaseConfig(4279)
				};
				List<IComparer<ActionInfo>> list = new List<IComparer<ActionInfo>>
				{
					sort
				};
				for (int i = 0; i < tieBreakerColumns.Length; i++)
				{
					string columnKey = tieBreakerColumns[i];
					DomainTable domainTable = ColDefs.IncreaseConfig(columnKey);
					if (domainTable != null && sort != domainTable)
					{
						list.Add(domainTable);
					}
				}
				list.Add(new CollectorHostComparer());
				bool flag = items.Sort(new TargetItemComparer(list, ascending));
				if (flag && SortApplied != null)
				{
					SortApplied(this);
				}
			}
		}

		/// <summary>
		/// Runs on the render queue. It drains every queued change, then calls the completion
		/// callback, then clears processingScheduled.
		/// </summary>
		private void ProcessItemChanges()
		{
			while (pendingItemChanges.Any<TargetItemChange>())
			{
				TargetItemChange change;
				if (pendingItemChanges.TryDequeue(out change))
				{
					applyItemChange(change);
				}
			}
			itemChangesApplied();
			Interlocked.CompareExchange(ref processingScheduled, 0, 1);
			// A change enqueued after the drain but before the flag was cleared saw the flag at 1
			// and did not schedule a pass. This check re-arms scheduling so such a change is not
			// stranded.
			if (pendingItemChanges.Any<TargetItemChange>())
			{
				EnqueueItemChange(PluginManager.managerMap);
			}
		}
	}
}
