/*
 * Keeps one summary's collection of collector/host items in step with the summary's events and
 * refreshes their statistics in the background. The constructor subscribes to summary and
 * graph-state events. Handlers either raise ItemChanged, whose changes are queued and drained on
 * the caller's render queue, or record items in pendingUpdates and set updateSignal. After fbl
 * starts StatUpdateLoop, each signal leads to AllocateStream, which fetches stats for the queued
 * items (or every item), pushes a shared maximum to them and reapplies the current sort. The
 * render callbacks must be installed through BuildDomain(ProcessTable, ...) before queued changes
 * reach the display; Dispose stops the loop and detaches the summary handlers.
 */
using System;
using Seldevel;
using Seldevel.CoreFeatures;
using System.Threading.Tasks;
using System.Threading;
using Seldevel.Controller;
using System.Collections.Concurrent;
using Seldevel.Model;
using System.Collections.ObjectModel;
using Seldevel.Common;
using Seldevel.Settings;
using System.Linq;
using System.Collections.Generic;
using Seldevel.Model.CoreFeatures;
using System.Net;

namespace IxdaRex {
	public sealed class SelectionDesigner : PageList {
		/// <summary>
		/// Receives an Action that must be run on the render queue; QueueChange passes
		/// ProcessQueuedChanges and OnTargetHostChanged passes a direct applyChange call.
		/// </summary>
		public delegate void ProcessTable (Action scheduleActionInRenderQueue);

		public delegate void TemplateType (ReferenceCollection summaryItemChange);

		public delegate void ToolbarStack (ReferenceCollection itemChange);

		/// <summary>
		/// Cancelled only in Dispose; StatUpdateLoop and AllocateStream check it between steps and
		/// return early.
		/// </summary>
		CancellationTokenSource cancellation = new CancellationTokenSource ();

		/// <summary>
		/// Keyed by item UniqueID with the item as value, so repeated hop events for one item
		/// collapse into one entry; the reloadAllKey entry carries a null value and means every
		/// item must be refreshed.
		/// </summary>
		private readonly ConcurrentDictionary<string, ServerEditor> pendingUpdates = new ConcurrentDictionary<string, ServerEditor> ();

		/// <summary>
		/// A fresh GUID string per instance, used only as the marker key for a full reload in
		/// pendingUpdates.
		/// </summary>
		private readonly string reloadAllKey = Guid.NewGuid ().ToString ();

		/// <summary>
		/// Auto-reset, so several Set calls before the loop waits collapse into one wakeup; that is
		/// enough because AllocateStream drains the whole pendingUpdates dictionary each time.
		/// </summary>
		private readonly AutoResetEvent updateSignal = new AutoResetEvent (false);

		/// <summary>
		/// A value of zero or less turns the debounce off, because StatUpdateLoop only waits when
		/// Ticks &gt; 0.
		/// </summary>
		private TimeSpan statUpdateDebounceWait = TimeSpan.FromMilliseconds (50);

		public TimeSpan StatUpdateDebounceWait {
			get { return this.statUpdateDebounceWait; }
			set { this.statUpdateDebounceWait = value; }
		}

		private OutlineFactory<ServerEditor> items = new OutlineFactory<ServerEditor> ();

		/// <summary>
		/// ColDefs gets the result of colDefs.eyi(), while DefaultColDefs keeps the instance that
		/// was passed in.
		/// </summary>
		public SelectionDesigner (IPingServer pingServer, ISummary summary, DisplaySettings displaySettings, GeneralSettings generalSettings, MethodSite colDefs, Seldevel.Licensing.LicenseStatusMode effectiveMode, bool loadHosts = false)
			: base (pingServer, displaySettings, generalSettings) {
			this.bvs = pingServer;
			this.summary = summary;
			this.EffectiveMode = effectiveMode;
			this.configurationId = this.summary.ConfigurationID;
			this.ColDefs = colDefs.eyi ();
			this.DefaultColDefs = colDefs;
			if (loadHosts) {
				// Runs before any summary event is subscribed below, so events raised while the
				// initial items are built reach none of these handlers.
				this.fbm ();
			}

			this.TgvmCollection = new StreamManager (pingServer, this, true, this.EffectiveMode);
			// Lets TgvmCollection ask this class for a host's hop number through GetHopNumber.
			this.TgvmCollection.ccb = new StreamManager.FormConverter (this.GetHopNumber);
			this.TgvmCollection.add_ReplaceRegistry (new DialogSet (base.BuildDomain));
			this.TgvmCollection.add_ReplaceRegistry (new Action<LineHelper> (this.OnTgvmDataChanged));
			this.summary.TraceHopEvent += this.OnTraceHopEvent;
			this.summary.HostNameResolved += this.OnHostNameResolved;
			this.summary.TargetHostChanged += this.OnTargetHostChanged;
			this.summary.SummaryChanged += this.OnSummaryChanged;
			this.summary.SummaryRenamed += this.OnSummaryRenamed;
			this.summary.CollectorConfigurationChanged += this.OnCollectorConfigurationChanged;
			this.summary.CollectorStatusChanged += this.OnCollectorStatusChanged;
			// Graph-state events: a state change goes through OnGraphStateChanged's filter,
			// ReplaceRegistry reloads unconditionally, and ExitOptions reloads only when
			// bvr.get_JoinNode() is true.
			this.bvr.add_BuildDomain (this.OnGraphStateChanged);
			this.bvr.add_ReplaceRegistry (this.RequestReloadAll);
			this.bvr.add_ExitOptions (this.OnGraphInvalidated);
		}

		public event TemplateHelper Sorted;

		public ReadOnlyCollection<ServerEditor> BuildDomain () {
			return items.ReplaceRegistry ().AsReadOnly ();
		}

		/// <summary>
		/// True when items.fbb returns a non-null item for the IsNotDefault predicate, that is, an
		/// item other than BookmarkSite.addressHandle.
		/// </summary>
		public bool HasItems => this.items.fbb (IsNotDefault) != null;

		public bool RebuildDatabase () {
			return this.summary.AnyRequireEntireDataAggregation ();
		}

		private string configurationId;

		public override string ReplaceRegistry () {
			return this.configurationId;
		}

		/// <summary>
		/// The id is stored before the summary call, so ReplaceRegistry returns the new id even
		/// when SetConfigID throws the swallowed OperationCanceledException.
		/// </summary>
		public override void SetConfiguration (string configID) {
			try {
				this.configurationId = configID;
				this.summary.SetConfigID (configID);
			} catch (OperationCanceledException) { // Client object is closed or disposed.
												   // Might be a race condition.
			}
		}

		private TimeSpan traceInterval;

		public override TimeSpan JoinNode () {
			return this.traceInterval;
		}

		public override void SetTraceInterval (TimeSpan interval) {
			this.traceInterval = interval;
		}

		/// <summary>
		/// Holds the largest Maximum found in the last AllocateStream pass; UpdateMaximum hands it
		/// to every item.
		/// </summary>
		public float bwu = 0f;

		public event ToolbarStack ItemChanged;

		public event GroupProvider SummaryRenamed;

		public event WindowList TargetHostChanged;

		public event Action<IConfigurationChangedArgs> CollectorConfigurationChanged;

		[field: System.Diagnostics.DebuggerBrowsable (System.Diagnostics.DebuggerBrowsableState.Never)]
		private StreamManager tgvmCollection;

		public override StreamManager TgvmCollection {
			get { return this.tgvmCollection; }
			protected set { this.tgvmCollection = value; }
		}

		[field: System.Diagnostics.DebuggerBrowsable (System.Diagnostics.DebuggerBrowsableState.Never)]
		private Seldevel.Licensing.LicenseStatusMode effectiveMode;

		public Seldevel.Licensing.LicenseStatusMode EffectiveMode {
			get { return this.effectiveMode; }
			private set { this.effectiveMode = value; }
		}

		[field: System.Diagnostics.DebuggerBrowsable (System.Diagnostics.DebuggerBrowsableState.Never)]
		private ComponentCollection currentSort;

		public ComponentCollection CurrentSort {
			get { return this.currentSort; }
			private set { this.currentSort = value; }
		}

		[field: System.Diagnostics.DebuggerBrowsable (System.Diagnostics.DebuggerBrowsableState.Never)]
		private bool currentSortAscending;

		public bool CurrentSortAscending {
			get { return this.currentSortAscending; }
			private set { this.currentSortAscending = value; }
		}

		public bool IsAllTargets => this.summary.IsAllTargets;

		/// <summary>
		/// Tolerates a null summary here, although most other members dereference summary without a
		/// check.
		/// </summary>
		public string Name {
			get {
				if (this.summary == null)
					return string.Empty;
				else
					return this.summary.Name;
			}

			set {
				if (this.summary != null) {
					this.summary.Name = value;
				}
			}
		}

		public string UniqueID => this.summary.UniqueID;

		private ISummary summary;

		/// <summary>
		/// Sets the new IP on the matching item and applies a HostIPChanged change straight through
		/// scheduleInRenderQueue, bypassing pendingChanges. Before the render callbacks are
		/// installed, only the IP is updated. The args are then forwarded to TargetHostChanged
		/// subscribers whether or not an item matched.
		/// </summary>
		private void OnTargetHostChanged (ITargetHostChangedArgs args) {
			var change = new ReferenceCollection { Change = SummaryChangeType.HostIPChanged };

			var item = this.items.fbb (prof => LineDesigner.ReplaceRegistry (prof.get_ReplaceRegistry (), args.CollectorID) &&
									  prof.bxp.HostID == args.HostID);

			if (item != null) {
				item.bxp.IPAddress = args.IPAddress;

				change.TargetItem = item;

				if (this.scheduleInRenderQueue != null) {
					this.scheduleInRenderQueue (() => this.applyChange (change));
				}
			}

			if (this.TargetHostChanged == null)
				return;

			this.TargetHostChanged (args);
		}

		/// <summary>
		/// One-shot start: a second call throws. LongRunning gives the blocking loop its own thread
		/// instead of tying up a pool thread.
		/// </summary>
		public void fbl () {
			if (this.started) {
				throw new Exception (ContextTree.ReplaceRegistry (87648));
			}

			this.started = true;

			var task = Task.Factory.StartNew (this.StatUpdateLoop, TaskCreationOptions.LongRunning);
		}

		/// <summary>
		/// May be called only once, because a second call throws. It creates pendingChanges and
		/// hooks QueueChange to ItemChanged; until then, ItemChanged raised by the handlers reaches
		/// only outside subscribers.
		/// </summary>
		public void BuildDomain (ProcessTable scheduleInRenderQueue, TemplateType applyChange, Action changesApplied) {
			if (this.scheduleInRenderQueue != null) {
				throw new Exception (ContextTree.ReplaceRegistry (87711));
			}
			this.scheduleInRenderQueue = scheduleInRenderQueue;
			this.applyChange = applyChange;
			this.changesApplied = changesApplied;
			this.pendingChanges = new ConcurrentQueue<ReferenceCollection> ();
			this.ItemChanged += this.QueueChange;
		}

		private ProcessTable scheduleInRenderQueue;
		private TemplateType applyChange;
		private ConcurrentQueue<ReferenceCollection> pendingChanges;
		private Action changesApplied;
		private int processingChanges = 0;
		private bool started = false;

		/// <summary>
		/// Null changes are not enqueued but can still trigger scheduling. The compare-exchange
		/// from 0 to 1 allows at most one scheduled ProcessQueuedChanges; changes arriving while it
		/// runs are only enqueued and picked up by that drain.
		/// </summary>
		private void QueueChange (ReferenceCollection change) {
			if (change != null) {
				this.pendingChanges.Enqueue (change);
			}

			if (this.scheduleInRenderQueue != null && Interlocked.CompareExchange (ref this.processingChanges, 1, 0) == 0 && this.scheduleInRenderQueue != null) {
				this.scheduleInRenderQueue (this.ProcessQueuedChanges);
			}
		}

		/// <summary>
		/// Returns 0 when no item matches the collector and host, or when the item's bxo is null.
		/// </summary>
		private int GetHopNumber (IHost host, string collectorId) {
			var vc = this.HideBookmark (collectorId, host.HostID);
			return vc?.bxo?.Hop ?? 0;
		}

		/// <summary>
		/// Reacts only while TgvmCollection.get_ReplaceRegistry() is false: it moves bvr from
		/// containerCount to optionsInitialized, or from the default state sets bvr's JoinNode flag
		/// to true.
		/// </summary>
		private void OnTgvmDataChanged (LineHelper change) {
			if (!this.TgvmCollection.get_ReplaceRegistry ()) {
				if (this.bvr.get_ReplaceRegistry () == QueueSerializer.StreamEditor.containerCount) {
					this.bvr.set_ReplaceRegistry (QueueSerializer.StreamEditor.optionsInitialized);
				} else if (this.bvr.get_ReplaceRegistry () == default (QueueSerializer.StreamEditor)) {
					this.bvr.set_JoinNode (true);
				}
			}
		}

		/// <summary>
		/// Hosts whose collector cannot be found are skipped. A null result from GetHost makes
		/// GetOrCreateItem fall back to the collector's target host.
		/// </summary>
		public void fbm () {
			foreach (var fileToken in this.summary.Hosts) {
				var collector = this.bvs.GetCollectorByID (fileToken.CollectorID);
				if (collector == null) {
					continue;
				}

				var target = collector.GetHost (fileToken.HostID);
				this.GetOrCreateItem (collector, target);
			}
		}

		/// <summary>
		/// Selects this collector's items for which StubTable.ReplaceRegistry holds against the new
		/// configuration name, stores the name on each and raises HostUpdated for it, then forwards
		/// the args.
		/// </summary>
		private void OnCollectorConfigurationChanged (IConfigurationChangedArgs args) {
			var changedItems = this.items.fbd (vc =>
									LineDesigner.ReplaceRegistry (vc.get_ReplaceRegistry (), args.CollectorID) &&
									StubTable.ReplaceRegistry (vc.bxo.get_ReplaceRegistry (), args.ConfigurationName));

			foreach (var profileToken in changedItems) {
				profileToken.bxo.set_ReplaceRegistry (args.ConfigurationName);
				this.NotifyItemUpdated (profileToken);
			}

			if (this.CollectorConfigurationChanged == null)
				return;

			this.CollectorConfigurationChanged (args);
		}

		/// <summary>
		/// Only items whose status differs from the new one are updated and notified, so an
		/// unchanged status raises no HostUpdated.
		/// </summary>
		private void OnCollectorStatusChanged (ICollectorStatusEventArgs args) {
			var changedItems = this.items.fbd (vc =>
									LineDesigner.ReplaceRegistry (vc.get_ReplaceRegistry (), args.CollectorID) &&
									vc.bxo.get_ReplaceRegistry () != args.NewStatus);

			foreach (var profileToken in changedItems) {
				profileToken.bxo.set_ReplaceRegistry (args.NewStatus);
				this.NotifyItemUpdated (profileToken);
			}

			if (GeneralSettings.AutoShowTimelineGraphsForTargetsOnSummary && args.FirstTimeStarted) {
				var sourceTarget = this.bvs.GetCollectorByID (args.CollectorID).TargetHost;
				// Reads get_JoinNode from TgvmCollection.fcl()'s GraphTemporals; when either is
				// null, the value falls back to whether TgvmCollection is empty.
				var hasDatesRemaining = this.TgvmCollection.fcl ()?.GraphTemporals?.get_JoinNode ()
									   ?? (this.TgvmCollection.Count == 0);
				// BuildDomain(int, string) throws when no item exists for the collector's target
				// host.
				var result = this.BuildDomain (sourceTarget.HostID, args.CollectorID);

				if (hasDatesRemaining) {
					result.ExitOptions ();
				}
			}
		}

		private void OnSummaryRenamed (string id, string name) {
			if (this.SummaryRenamed == null)
				return;

			this.SummaryRenamed (id, name);
		}

		/// <summary>
		/// Passes FormAttribute.addressHandle as the stat, so only the host part of the update path
		/// runs unless that value is a real stat; a HostUpdated change is raised only if the host
		/// data changed.
		/// </summary>
		private void OnHostNameResolved (IHostNameResolutionArgs args) {
			var item = this.HideBookmark (args.CollectorID, args.HostID);
			if (item != null) {
				this.BuildDomain (item, FormAttribute.addressHandle);
			}
		}

		/// <summary>
		/// The default change type creates or fetches one item, and HostRemoved drops matching
		/// items without closing their collector. Any other type narrows to one item when HostID
		/// &gt; 0, otherwise to all of the collector's items when a CollectorID is given. Every
		/// collected item is then reported through ItemChanged with the original change type.
		/// </summary>
		private void OnSummaryChanged (ISummaryChangedEventArgs args) {
			var changedItems = new List<ServerEditor> ();

			if (args.ChangeType == default (SummaryChangeType)) {
				var vc = this.CreateItem (args.CollectorID, args.HostID);
				changedItems.Add (vc);

			} else if (args.ChangeType == SummaryChangeType.HostRemoved) {
				this.items.ReplaceRegistry ().ForEach (fileEvent => {
					if (fileEvent.bxp.HostID != args.HostID) {
						return;
					}

					if (!LineDesigner.ReplaceRegistry (fileEvent.get_ReplaceRegistry (), args.CollectorID)) {
						return;
					}

					this.RemoveItem (fileEvent, false);
					changedItems.Add (fileEvent);
				});
			} else if (args.HostID > 0) {
				var q = this.items.fbb (fileEvent => fileEvent.bxp.HostID == args.HostID && LineDesigner.ReplaceRegistry (fileEvent.get_ReplaceRegistry (), args.CollectorID));
				if (q != null) {
					changedItems.Add (q);
				}

			} else if (!string.IsNullOrEmpty (args.CollectorID)) {
				changedItems = this.items.fbd (q => LineDesigner.ReplaceRegistry (q.get_ReplaceRegistry (), args.CollectorID));
			}

			if (this.ItemChanged != null) {
				foreach (var i in changedItems) {
					// Re-checked per item so that a handler detached during the loop stops further
					// calls.
					if (this.ItemChanged == null)
						continue;

					this.ItemChanged (new ReferenceCollection { TargetItem = i, Change = args.ChangeType });
				}
			}
		}

		/// <summary>
		/// A cancellation from a closed or disposed summary is swallowed, like in SetConfiguration.
		/// </summary>
		public void HideBookmark (string sessionId) {
			try {
				this.summary.RemoveAllHostsFromSession (sessionId);
			} catch (OperationCanceledException) {
				// Race condition.
			}
		}

		/// <summary>
		/// Only asks the summary to drop the host; the items collection itself shrinks in the
		/// HostRemoved branch of OnSummaryChanged.
		/// </summary>
		public void BuildDomain (ServerEditor item) {
			if (item == null)
				return;

			this.summary.RemoveHost (item.get_ReplaceRegistry (), item.bxp.HostID);
		}

		/// <summary>
		/// When close is false, the collector keeps running and only the display item goes away.
		/// </summary>
		private void RemoveItem (ServerEditor item, bool close) {
			if (close) {
				item.Collector.Close ();
			}

			this.items.ReplaceRegistry (item);
		}

		private void OnGraphStateChanged () {
			// Reloads in the idHeader or containerCount states, and in the default or
			// optionsInitialized states only while bvr.get_JoinNode() is false.
			if (this.bvr.get_ReplaceRegistry () == QueueSerializer.StreamEditor.idHeader ||
				this.bvr.get_ReplaceRegistry () == QueueSerializer.StreamEditor.containerCount ||
				((this.bvr.get_ReplaceRegistry () == default (QueueSerializer.StreamEditor) ||
				  this.bvr.get_ReplaceRegistry () == QueueSerializer.StreamEditor.optionsInitialized) &&
				 !this.bvr.get_JoinNode ())) {
				this.RequestReloadAll ();
			}
		}

		private void OnGraphInvalidated () {
			if (this.bvr.get_JoinNode ()) {
				this.RequestReloadAll ();
			}
		}

		private void RequestReloadAll () {
			// TryAdd is a no-op when a full reload is already pending, so repeated requests cost
			// one wakeup.
			this.pendingUpdates.TryAdd (this.reloadAllKey, null); // Signals all.
			this.updateSignal.Set ();
		}

		/// <summary>
		/// Events for unknown items are ignored. Otherwise bvr's date moves forward when
		/// BitmapTree.ReplaceRegistry allows it, the single item is queued for a stats refresh
		/// while bvr.get_ReplaceRegistry() holds, and the event is always passed on to
		/// TgvmCollection.
		/// </summary>
		private void OnTraceHopEvent (ITraceEventArgs args) {
			var vc = this.HideBookmark (args.CollectorID, args.HostID);
			if (vc == null)
				return;

			if (BitmapTree.ReplaceRegistry (this.bvr.get_ReplaceRegistry (), args.TraceDate)) {
				this.bvr.set_ReplaceRegistry (args.TraceDate);
			}

			if (this.bvr.get_ReplaceRegistry ()) {
				this.pendingUpdates.TryAdd (vc.UniqueID, vc);
				this.updateSignal.Set ();
			}

			this.TgvmCollection.ReplaceRegistry (args, true);
		}

		/// <summary>
		/// Creates a trace through bvs, makes sure the display item and the summary host exist for
		/// its target host, and discards that item.
		/// </summary>
		public ICollector BuildDomain (string target, string configuration, IPAddress address, string name, TimeSpan interval, bool start = true) {
			var collID = this.bvs.CreateNewTrace (target, address, configuration, name, interval, null, start);
			var collector = this.bvs.GetCollectorByID (collID);
			// This is done defensively to make sure the target item is correctly
			// displayed.
			var x = this.BuildDomain (collector.CollectorId, collector.TargetHost.HostID);

			return collector;
		}

		/// <summary>
		/// The summary host is added only when CreateItem returns non-null.
		/// </summary>
		public ServerEditor BuildDomain (string collectorId, int hostId) {
			var item = this.CreateItem (collectorId, hostId);
			if (item != null) {
				this.summary.AddHost (collectorId, hostId);
			}

			return item;
		}

		/// <summary>
		/// Falls back to BookmarkSite.addressHandle when the collector id is unknown.
		/// </summary>
		private ServerEditor CreateItem (string collectorId, int hostId) {
			ServerEditor item = BookmarkSite.addressHandle;

			var collector = this.bvs.GetCollectorByID (collectorId);
			if (collector != null) {
				var target = collector.GetHost (hostId);
				item = this.GetOrCreateItem (collector, target);
			}

			return item;
		}

		/// <summary>
		/// Returns null for a null collector. A null host means the collector's target host, and
		/// isTargetHost is set accordingly. An empty collector id or a host id of 0 throws before
		/// the lookup.
		/// </summary>
		private ServerEditor GetOrCreateItem (ICollector collector, IHost host) {
			var vc = BookmarkSite.addressHandle;

			if (collector == null)
				return null;

			var isTargetHost = false;
			if (host == null) {
				host = collector.TargetHost;
				isTargetHost = true;
			} else {
				isTargetHost = collector.TargetHost == host;
			}

			if (host != null) {
				if (string.IsNullOrEmpty (collector.CollectorId)) {
					throw new Exception (ContextTree.ReplaceRegistry (87786));
				}

				if (host.HostID == 0) {
					throw new Exception (ContextTree.ReplaceRegistry (87881));
				}

				var hasCreatedSummaryItem = false;
				// Matches existing items by collector SessionID and host id, while the other
				// lookups in this class match by collector id; the factory runs only when nothing
				// matches.
				var item =
					this.items.ReplaceRegistry (
						prof => LineDesigner.ReplaceRegistry (prof.get_JoinNode (), collector.SessionID) && prof.bxp.HostID == host.HostID, // Match
						() => {
							hasCreatedSummaryItem = true;
							return new ServerEditor[] {
						new ServerEditor(host, collector, isTargetHost),
					};
						} // Create New
					);

				var created = item.FirstOrDefault ();

				// Updates alert status on duplicated Host lines.
				if (hasCreatedSummaryItem) {
					// Subscribed only when a new item was created, so each created item gets one
					// alert handler, which ignores alerts for other hosts.
					collector.HostHasAlertChanged += (IHostHasAlertChangedArgs e) => {
						if (e.HostID != host.HostID)
							return;

						created.bxo.ExitOptions (e.HasAlert);
						this.NotifyItemUpdated (created);
					};
				}

				vc = created;

				// Moves bvr's date forward to the collector's data end when
				// BitmapTree.ReplaceRegistry allows it.
				if (BitmapTree.ReplaceRegistry (this.bvr.get_ReplaceRegistry (), collector.GetDataTemporals ().End)) {
					this.bvr.set_ReplaceRegistry (collector.GetDataTemporals ().End);
				}
			}
			return vc;
		}

		public void RebuildDatabase (ServerEditor item) {
			var x = item.Collector.Start ();
		}

		public void HideBookmark (ServerEditor item) {
			var x = item.Collector.Pause ();
		}

		/// <summary>
		/// Closes the collector and passes the host to TgvmCollection.fcv.
		/// </summary>
		public void ReplaceSolution (ServerEditor item) {
			var x = item.Collector.Close ();
			this.TgvmCollection.fcv (item.bxp);
		}

		public bool BuildDomain (string collectorId) {
			var b = this.items.fbc (
					prof => LineDesigner.ReplaceRegistry (prof.get_ReplaceRegistry (), collectorId)
					);

			return b;
		}

		/// <summary>
		/// Throws instead of returning null when no item matches.
		/// </summary>
		public NodeDesigner BuildDomain (int hostId, string collectorId)
		{
			var item = this.HideBookmark (collectorId, hostId);
			if (item != null)
			{
				var tgvm = this.fbn (item);

				return (tgvm);
			}
			throw new Exception (ContextTree.ReplaceRegistry (87966));
		}

		public void fbq (ICollector collector, IHost host) {
			var item = this.HideBookmark (collector.CollectorId, host.HostID);
			if (item != null) {
				item.Collector.ReResolveDnsName (host.HostID);
			}
		}

		public void BuildDomain (ICollector collector, IHost host, string newName) {
			var item = this.HideBookmark (collector.CollectorId, host.HostID);
			if (item != null) {
				item.Collector.RenameHost (host.HostID, newName);
			}
		}

		public NodeDesigner fbn (ServerEditor item) {
			return this.fbr (item.Collector, item.bxp);
		}

		/// <summary>
		/// Fetches the tgvm for the host and collector, then sets its two bounds from its own data
		/// temporals: End through set_OrderXmlFile and Start through set_ExitOptions.
		/// </summary>
		public NodeDesigner fbr (ICollector collector, IHost host) {
			var tgvm = this.TgvmCollection.JoinNode (host, collector.CollectorId);

			var temporals = tgvm.get_ReplaceRegistry ().GetDataTemporals ();
			tgvm.set_OrderXmlFile (temporals.End);
			tgvm.set_ExitOptions (temporals.Start);

			return tgvm;
		}

		/// <summary>
		/// An empty collector id or a host id of 0 throws. No match gives null, which every caller
		/// checks. An InvalidOperationException from the lookup is rethrown with the collector and
		/// host in the message.
		/// </summary>
		public ServerEditor HideBookmark (string collectorId, int hostId) {
			if (string.IsNullOrEmpty (collectorId)) {
				throw new Exception (ContextTree.ReplaceRegistry (87997));
			}

			if (hostId == 0) {
				throw new Exception (ContextTree.ReplaceRegistry (88114));
			}

			try {
				var found = this.items.fbb (item => LineDesigner.ReplaceRegistry (item.get_ReplaceRegistry (), collectorId) && item.bxp.HostID == hostId);
				return found;
			} catch (InvalidOperationException other) {
				throw new Exception (string.Format (ContextTree.ReplaceRegistry (88209), collectorId, hostId), other);
			}
		}

		public override void Dispose () {
			this.cancellation.Cancel ();
			// Set after Cancel wakes a loop blocked on updateSignal, so it sees the cancellation
			// and returns.
			this.updateSignal.Set ();

			this.summary.TraceHopEvent -= this.OnTraceHopEvent;
			this.summary.HostNameResolved -= this.OnHostNameResolved;
			this.summary.SummaryChanged -= this.OnSummaryChanged;
			this.summary.TargetHostChanged -= this.OnTargetHostChanged;
			this.summary.SummaryRenamed -= this.OnSummaryRenamed;
			this.summary.CollectorConfigurationChanged -= this.OnCollectorConfigurationChanged;
			// QueueChange was hooked to ItemChanged only if the render callbacks were installed,
			// which is when pendingChanges exists.
			if (this.pendingChanges != null) {
				this.ItemChanged -= this.QueueChange;
			}

			if (PathToken.ReplaceRegistry (this.summary) != null) {
				this.summary.Dispose ();
			}

			base.Dispose ();
		}

		/// <summary>
		/// Queues a full reload and runs AllocateStream on the calling thread without setting
		/// updateSignal.
		/// </summary>
		public void ConnectToolbox () {
			this.pendingUpdates.TryAdd (this.reloadAllKey, null);
			this.AllocateStream ();
		}

		public void ReduceProject () {
			this.RequestReloadAll ();
		}

		/// <summary>
		/// If the reload marker is found in any iteration, the list becomes every item and the
		/// dictionary is cleared. Otherwise each removed entry's item is collected. For example,
		/// pending {A, B} gives [A, B], while pending {A, marker} gives all items. A failed
		/// TryRemove means the entry is already gone and is skipped.
		/// </summary>
		public void AllocateStream () {
			var list = new List<ServerEditor> ();
			foreach (var item in this.pendingUpdates) {
				ServerEditor containerToken;
				if (this.pendingUpdates.TryRemove (this.reloadAllKey, out containerToken)) // signal to reload all.
				{
					list = this.items.ReplaceRegistry ();
					this.pendingUpdates.Clear ();
					break;
				}
				if (!this.pendingUpdates.TryRemove (item.Key, out containerToken)) {
					continue;
				}

				list.Add (containerToken);
			}

			foreach (var profileToken in list) {
				var start = this.bvr.get_RebuildDatabase ();
				var end = this.bvr.get_BuildDomain ();
				// In the idHeader state, the range starts at DateTime.MinValue instead of bvr's
				// start.
				if (this.bvr.get_ReplaceRegistry () == QueueSerializer.StreamEditor.idHeader) {
					start = DateTime.MinValue;
				}

				var taskSizeStats = profileToken.Collector.GetTraceStatsByHostIDs (
					new int[1] {
						profileToken.bxp.HostID,
					},
					start,
					end,
					this.ColDefs.StatDefs.eyk ()
				);
				// A null result is skipped either way: closed collectors continue here, and others
				// fail the Length == 1 test below.
				if (taskSizeStats == null) {
					if (profileToken.Collector.GetStatus () == CollectorStatus.Closed)
						continue;
				}

				// Returning here also skips the maximum and sort pass below.
				if (this.cancellation.IsCancellationRequested) {
					return;
				}

				if (taskSizeStats?.Stats?.Length == 1) {
					taskSizeStats.SetStatDefs (this.ColDefs.StatDefs);
					this.BuildDomain (profileToken, taskSizeStats.Stats[0]);
				}
			}

			// Force an update of all profiles using the max value found from any profile.
			if (list.Any ()) {
				// Runs only when at least one item was processed. The new maximum is stored in
				// bwu, items for which UpdateMaximum returns true are notified, and then the
				// current sort is reapplied.
				var max = this.items.ReplaceRegistry (GetMaximum);
				if (max != this.bwu) {
					this.bwu = max;
				}

				this.items.fbd (this.UpdateMaximum).ForEach (this.RefreshItem);
				this.IncreaseDialog ();
			}
		}

		private void StatUpdateLoop () {
			ViewEditor.fbj (ContextTree.ReplaceRegistry (88324));

			// Never set, so the WaitOne below simply sleeps for the debounce time.
			var debounceEvent = new ManualResetEvent (false);

			while (!this.cancellation.IsCancellationRequested) {
				// The debounce is skipped while bvr.get_ReplaceRegistry() holds. Signals that
				// arrive during the sleep or during AllocateStream leave updateSignal set, so the
				// next wait returns at once.
				if (this.StatUpdateDebounceWait.Ticks > 0 && !this.bvr.get_ReplaceRegistry ())
				{
					// Debounce by waiting for the value to stop changing.
					debounceEvent.WaitOne (this.StatUpdateDebounceWait);
				}
				// Wait for someone to say to reload--
				// This is going to be signaled.
				this.updateSignal.WaitOne ();

				if (this.cancellation.IsCancellationRequested) {
					return;
				}

				this.AllocateStream ();
			}
		}

		private void NotifyItemUpdated (ServerEditor item) {
			if (this.ItemChanged == null)
				return;

			this.ItemChanged (new ReferenceCollection { TargetItem = item, Change = SummaryChangeType.HostUpdated });
		}

		/// <summary>
		/// The hop number is 0 when stat or its StatDefs is null. The host part is updated only
		/// when bxp exists, and the stat part only when stat exists; HostUpdated is raised only if
		/// either part reports a change.
		/// </summary>
		public void BuildDomain (ServerEditor item, IRouteHostStat stat) {
			var num = (ushort?)stat?.StatDefs?.HostHopNumber.get_ExitOptions (stat, 0) ?? 0;

			var statChanged = false;
			var hostChanged = false;

			var pr = item.bxo;
			if (item.bxp != null) {
				hostChanged = pr.ReplaceRegistry ((int)num, item.bxr, item.bxp);
			}

			if (stat != null) {
				statChanged = pr.ReplaceRegistry (stat);
				pr.Hop = num;
			}

			if (statChanged || hostChanged) {
				this.NotifyItemUpdated (item);
			}
		}

		/// <summary>
		/// Does nothing until a sort has been chosen through BuildDomain(ComponentCollection,
		/// bool).
		/// </summary>
		public void IncreaseDialog () {
			if (this.CurrentSort == null)
				return;

			this.BuildDomain (this.CurrentSort, this.CurrentSortAscending);
		}

		/// <summary>
		/// The sort is stored even when null, which disables IncreaseDialog's re-sorting.
		/// </summary>
		public void BuildDomain (ComponentCollection sort, bool ascending) {
			this.CurrentSort = sort;
			this.CurrentSortAscending = ascending;

			var vc = this.CurrentSort;
			if (vc == null)
				return;

			string[] coms =
			{
				ContextTree.ReplaceRegistry (2619),
				ContextTree.ReplaceRegistry (28998),
				ContextTree.ReplaceRegistry (2634),
			};

			// The chosen sort comes first, then up to three named column comparers from ColDefs
			// (skipping missing ones or the sort itself), and AssemblyScope last as the final
			// tie-breaker.
			var comparers = new List<IComparer<EmulatorSettings>> ();
			comparers.Add (sort);
			foreach (var item in coms) {
				var com = this.ColDefs.ReplaceRegistry (item);
				if ((com != null) && (sort != com)) {
					comparers.Add (com);
				}
			}
			comparers.Add (new AssemblyScope ());

			var sortSucceeded = this.items.ReplaceRegistry (new ViewAttribute (comparers, ascending));
			// Sorted is raised only when the items collection reports that the sort succeeded.
			if (sortSucceeded) {
				if (this.Sorted != null) {
					this.Sorted (this);
				}
			}
		}

		private static bool IsNotDefault (ServerEditor item) {
			return item != BookmarkSite.addressHandle;
		}

		/// <summary>
		/// Runs on the render queue. It drains every queued change, calls changesApplied once per
		/// drain, resets processingChanges to 0, and then checks the queue again.
		/// </summary>
		private void ProcessQueuedChanges () {
			while (this.pendingChanges.Any ()) {
				ReferenceCollection containerItem;
				if (this.pendingChanges.TryDequeue (out containerItem)) {
					this.applyChange (containerItem);
				}
			}

			this.changesApplied ();
			var old = Interlocked.CompareExchange (ref this.processingChanges, 0, 1);

			// Check again to ensure that something didn't come in while finishing up.
			if (this.pendingChanges.Any ()) {
				this.QueueChange (FunctionSettings.addressHandle);
			}
		}

		/// <summary>
		/// True when the item's collector status is Closed.
		/// </summary>
		private static bool IsClosed (ServerEditor item) => item.bxo.get_ReplaceRegistry () == CollectorStatus.Closed;
		private void RemoveItemKeepOpen (ServerEditor item)
		{
			this.RemoveItem (item, false);
		}

		private static float GetMaximum (ServerEditor item)
		{
			return item.bxo.Maximum;
		}

		/// <summary>
		/// The boolean result decides which items AllocateStream notifies after a new maximum.
		/// </summary>
		private bool UpdateMaximum (ServerEditor item) {
			return item.bxo.ReplaceRegistry (this.bwu);
		}

		private void RefreshItem (ServerEditor item) {
			this.NotifyItemUpdated (item);
		}
	}
}
