/*
 * Drives a summary window that lists one table row per active collector and lets the user pause,
 * resume, remove, close, restart and open windows for the selected rows. The constructor must call
 * CreateViewModel first, because the context menu setup and every handler read
 * OptionitemsTableController; it then subscribes table and menu events and starts LoadNodes, which
 * fills the view model on a worker thread and then adds a row per node. View-model events come
 * back through Summary_Changed, which edits rows in place, or are queued with
 * BeginInvokeOnMainThread for title, sort, selection and row-order updates. The m_viewUpdating
 * flag is the state shared between Rows_Reordered and SyncRows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using Seldevel;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Resolve;
using Seldevel.Settings;
using Seldevel.Utility;
using Seldevel.ViewModel;

namespace IxdaRex.Mac
{
	public partial class SummaryWindowController : LineTable
	{
		// Model.Summary view model
		private ISummary m_vm;

		/// <summary>
		/// Holds 0 when no row sync is pending and 1 while a SyncRows call is queued or running;
		/// Rows_Reordered sets it with CompareExchange and SyncRows decrements it when done, so
		/// reorder events arriving in between are dropped and the queued sync reads the latest
		/// order instead.
		/// </summary>
		private volatile int m_viewUpdating = 0;

		// SummaryView view model
		public SelectionDesigner OptionitemsTableController {
			// Typed view over the base ViewModel; the cast throws InvalidCastException if
			// ViewModel holds any other type.
			get { return (SelectionDesigner)ViewModel; }
			set { ViewModel = value; }
		}

		/// <summary>
		/// Kept so its menu items stay wired to the selection handlers below for the life of the
		/// window.
		/// </summary>
		private PartitionTree m_contextMenu;

		public SummaryWindowController (ISummary viewModel)
		{
			m_vm = viewModel;
			// Must precede every later step, since the context menu, the callbacks and LoadNodes
			// all read OptionitemsTableController.
			CreateViewModel ();
			InitializeWindow (ImageInvoker.Summary);

			TableView.AllowsMultipleSelection = true;
			TableView.TimeGraphToggled += TimeGraph_Toggled;
			TableView.RowsReordered += Rows_Reordered;
			TableView.TargetActivated += ShowTargetWindow;

			// The menu reads the table's current selection through the selection provider, so each
			// handler acts on whatever rows are selected when it is chosen.
			m_contextMenu = new PartitionTree (new ComponentEditor (TableView.SelectionProvider), TgvmCollection);
			m_contextMenu.ShowTargetWindowMenuItem.Activated += Chunks_ShowAll_CmdHdlr;
			m_contextMenu.StopCloseMenuItem.Activated += Chunks_StopAndClose_CmdHdlr;
			m_contextMenu.PauseMenuItem.Activated += Collectors_Pause_CmdHdlr;
			m_contextMenu.ResumeMenuItem.Activated += Collectors_Resume_CmdHdlr;
			m_contextMenu.RemoveFromSummaryItem.Activated += Collectors_Stop_CmdHdlr;
			m_contextMenu.ResetAndRestartMenuItem.Activated += new EventHandler (Statistics_ResetAndRestart_CmdHdlr);
			m_contextMenu.SortTimegraphsMenuItem.Activated += Timegraphs_Sort_CmdHdlr;
			// Copied once here; a later change to the view model's IsAllTargets does not reach the
			// menu through this line.
			m_contextMenu.IsAllTargets = OptionitemsTableController.IsAllTargets;
			TableView.SetContextMenu (m_contextMenu);

			// Time graphs start unsorted; only Timegraphs_Sort_CmdHdlr turns HasSortedTimeGraphs
			// on.
			TableView.LiveSortTimeGraphs = false;
			TableView.HasSortedTimeGraphs = false;

			ScheduleTitleUpdate ();
			// LoadNodes is async void, so the constructor returns before the rows exist.
			LoadNodes ();
		}

		private void CreateViewModel()
		{
			OptionitemsTableController = new SelectionDesigner (
				DatabaseResolver.PingServer,
				m_vm,
				CdsOptionsContainer,
				DatabaseResolver.GeneralSettings,
				DatabaseResolver.SummaryColumnDefs,
				DatabaseResolver.CurrentLicense.EffectiveMode,
				false);

			// Gives the view model a main-thread dispatcher plus delegates it can call back to
			// restart a collector and to refresh statistics.
			OptionitemsTableController.SetCallbacks (BeginInvokeOnMainThread, RestartCollector, RefreshStatistics);
			OptionitemsTableController.Temporals.AppTimeGen = true;
			// Default focus covers all data; focus and graph periods come from the display
			// settings container passed in above.
			OptionitemsTableController.Temporals.FocusMode = QueueSerializer.StreamEditor.All;
			OptionitemsTableController.Temporals.DefaultFocusPeriod = CdsOptionsContainer.FocusPeriod;
			OptionitemsTableController.Temporals.GraphPeriod = CdsOptionsContainer.GraphPeriod;
			OptionitemsTableController.Temporals.GraphPeriodChanged += Graph_GraphPeriodChanged_CmdHdlr;
			OptionitemsTableController.ConfigurationChanged += m_cdsMgr_ConfigurationChanged;
			OptionitemsTableController.SummaryChanged += Summary_Changed;
			OptionitemsTableController.BroadcastConfigurationChanged += m_cdsMgr_BroadcastConfigurationChanged;
			// Runs after all four handlers are attached, so any change events raised while loading
			// are handled.
			OptionitemsTableController.LoadData ();
		}

		/// <summary>
		/// The node list is filled on the thread pool; rows are added only after that await, and
		/// each node gets its row assigned so Summary_Changed can later cast it and update it.
		/// </summary>
		private async void LoadNodes()
		{
			await Task.Run (() => LoadViewModel ());

			var nodes = OptionitemsTableController.ActiveNodes;
			foreach (var ii in nodes) {
				// Set before AddRow so the new row shows the time-graph state at once.
				ii.Item.HasTimegraph = TgvmCollection.HasTimeGraph (ii.Host.HostID, ii.CollectorId);
				ii.Row = TableView.AddRow (ii.Item, OptionitemsTableController.Statistics);
			}

			// Called only after every active node has a row.
			OptionitemsTableController.NodesLoaded ();
		}

		/// <summary>
		/// Loads the Default configuration from the integrated settings
		/// </summary>
		public override void LoadDefaultConfiguration ()
		{
			// Looks up the server's default configuration ID in client settings; if no
			// configuration is found, an error naming that ID is reported and the current display
			// settings stay as they are.
			string curCdsID = DatabaseResolver.PingServer.GetDefaultConfigID ();
			var csvs = DatabaseResolver.SettingStorage.GetClientSettings ().Configurations;
			var curCDS = DatabaseResolver.SettingStorage.GetClientConfiguration (curCdsID);
			if (curCDS == null) {
				DriveProvider.Instance.ReportError (new Exception (string.Format (ContextTree.ReplaceRegistry (9996), curCdsID)), false, null, null, null);
				return;
			}
				
			// The container is filled first so that ApplyDisplaySettings applies the new values.
			CdsOptionsContainer.CopyFrom (curCDS.DisplaySettings);
			base.ApplyDisplaySettings ();
		}

		protected override bool HasItems ()
		{
			// Counts all rows, selected or not.
			return TableView.GetAllItems ().Count > 0;
		}

		protected override void RestartAll ()
		{
			ResetAndRestart ();
		}

		/// <summary>
		/// Builds a one-button alert whose button carries the value true; the caller cancels
		/// cancelSource to dismiss it once the lookup finishes.
		/// </summary>
		private Task<bool> ShowLookupDialog (CancellationTokenSource cancelSource, string target)
		{
			var buttons = new ConfigEditor<bool>[1];
			buttons [0] = ConfigEditor<bool>.Create (LocalizationResources.Strings.DnsCancelLookup, true);
			return DiskQueue.ShowAlert<bool> (
				TimeSpan.FromMilliseconds (500),
				TableView,
				cancelSource,
				NSAlertStyle.Informational,
				LocalizationResources.Strings.DnsLookingUpTitle,
				string.Format (LocalizationResources.Strings.DnsLookingUpMessage, target),
				buttons);
		}

		// close the collector and start it again with the same settings
		private async Task RestartCollector (ICollector collector)
		{
			// The settings are read before Close so the replacement collector can be built with
			// the same configuration, interval, target and persistence mode.
			var configId = collector.GetConfigurationID ();
			var traceInterval = collector.GetTraceInterval ();
			var target = collector.OriginalTarget;
			var mode = collector.GetPersistenceMode ();
			collector.Close ();

			TreeNode tgvm;
			try {
				// If parsing fails, an alert is shown and the method returns with the old
				// collector already closed and no replacement added.
				tgvm = TreeNode.Parse (target);
			} catch (SolutionSettings excp) {
				await DiskQueue.ShowAlert (
					TableView,
					LocalizationResources.Strings.InvalidTraceTarget,
					excp.Message,
					NSAlertStyle.Warning);

				return;
			}

			var cancelLookupSource = new CancellationTokenSource ();
			// Lookup and dialog run together; whichever finishes first decides the path.
			var lookupHostnameTask = StreamQueue.Resolve (tgvm);
			var dlgLookupHostname = ShowLookupDialog (cancelLookupSource, tgvm.Target);

			IPAddress ip = null;
			var completed = await Task.WhenAny (lookupHostnameTask, dlgLookupHostname);
			// If the dialog finishes first, ip stays null and the collector is still added without
			// a resolved address.
			if (completed == lookupHostnameTask) {
				// host lookup completed turn off the spinner
				cancelLookupSource.Cancel ();
				try {
					ip = await lookupHostnameTask;
				} catch (ToolboxSite excp) {
					await DiskQueue.ShowAlert (
						TableView,
						LocalizationResources.Strings.InvalidTraceTarget,
						excp.Message,
						NSAlertStyle.Warning);

					return;
				}
			}

			var newCollector = OptionitemsTableController.AddCollector (tgvm.Target, tgvm.Hostname, ip, 
				configId, traceInterval, true);

			// AddCollector can return null, so the saved persistence mode is restored only on a
			// returned collector.
			if (newCollector != null) {
				newCollector.SetPersistenceMode (mode);
			}
		}

		/// <summary>
		/// The Collectors->Pause Command Handler
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event Data.</param>
		private void Collectors_Pause_CmdHdlr (object sender, EventArgs e)
		{
			// Only collectors reporting Running are paused; rows whose collector view is not found
			// are skipped.
			var ess = TableView.GetSelectedItems ();

			foreach (var i in ess) {
				if (i.Collector.GetStatus () == CollectorStatus.Running) {
					var j = OptionitemsTableController.GetCollectorView (i.Collector.CollectorId, i.Host.HostID);
					if (j != null) {
						OptionitemsTableController.Pause (j);
					}
				}
			}
		}

		/// <summary>
		/// The Timegraphs->Sort Command Handler
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event Data.</param>
		private void Timegraphs_Sort_CmdHdlr (object sender, EventArgs e)
		{
			// Walks every row, not just the selection, adding the time graph of each row that has
			// one, then flags sorted graphs and asks for a new layout.
			if (TableView.GetItems ().Any ()) {
				foreach (var i in TableView.GetItems ()) {
					if (i.HasTimegraph)
						TableView.SortedTimeGraphs.Add (TgvmCollection.GetTimeGraph (i.Host));
				}

				TableView.HasSortedTimeGraphs = true;
				TableView.NeedsLayout = true;
			}
		}

		/// <summary>
		/// The Collectors->Remove from Summary Command Handler
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event Data.</param>
		private void Collectors_Stop_CmdHdlr (object sender, EventArgs e)
		{
			// Unlike pause and resume, removal applies to each selected row regardless of
			// collector status.
			var ess = TableView.GetSelectedItems ();

			foreach (var i in ess) {
				var j = OptionitemsTableController.GetCollectorView (i.Collector.CollectorId, i.Host.HostID);
				if (j != null) {
					OptionitemsTableController.Remove (j);
				}
			}
		}

		/// <summary>
		/// The Collectors->Resume Command Handler
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event Data.</param>
		private void Collectors_Resume_CmdHdlr (object sender, EventArgs e)
		{
			var ess = TableView.GetSelectedItems ();

			foreach (var i in ess) {
				// Only collectors reporting Paused are resumed.
				if (i.Collector.GetStatus () == CollectorStatus.Paused) {
					var j = OptionitemsTableController.GetCollectorView (i.Collector.CollectorId, i.Host.HostID);
					if (j != null) {
						OptionitemsTableController.Resume (j);
					}
				}
			}
		}

		/// <summary>
		/// The Chunks->Stop & Close Command Handler
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event Data.</param>
		private void Chunks_StopAndClose_CmdHdlr (object sender, EventArgs e)
		{
			// Each selected row that maps to a collector view is stopped and closed; unmatched
			// rows are skipped.
			var ess = TableView.GetSelectedItems ();

			foreach (var i in ess) {
				var j = OptionitemsTableController.GetCollectorView (i.Collector.CollectorId, i.Host.HostID);
				if (j != null) {
					OptionitemsTableController.StopAndClose (j);
				}
			}
		}

		/// <summary>
		/// The Chunks->Show All Traces Command Handler
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event Data.</param>
		private void Chunks_ShowAll_CmdHdlr (object sender, EventArgs e)
		{
			// Opens a target window by session ID for each selected row that maps to a collector
			// view.
			var ess = TableView.GetSelectedItems ();

			foreach (var i in ess) {
				var j = OptionitemsTableController.GetCollectorView (i.Collector.CollectorId, i.Host.HostID);
				if (j == null) {
					continue;
				}
				var k = DatabaseResolver.ShowTargetWindow (j.SessionId, null, true);
			}
		}

		/// <summary>
		/// The Statistics->Reset and Restart Command Handler
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event Data.</param>
		private void Statistics_ResetAndRestart_CmdHdlr (object sender, EventArgs e)
		{
			// Same action as RestartAll.
			ResetAndRestart ();
		}

		private void ScheduleTitleUpdate ()
		{
			// Queued to the main thread so callers on any thread may schedule a title refresh.
			BeginInvokeOnMainThread (UpdateTitle);
		}

		private void TimeGraph_Toggled (ComponentCollection item, bool show)
		{
			OptionitemsTableController.SetTimeGraph (item, show);
		}

		void Graph_GraphPeriodChanged_CmdHdlr ()
		{
			// Sort info is rebuilt on the main thread because the graph period event may be raised
			// elsewhere.
			BeginInvokeOnMainThread (UpdateSortInfo);
		}

		private void Rows_Reordered (object sender)
		{
			// CompareExchange returns 0 only to the call that moved the flag from 0 to 1, so at
			// most one SyncRows is queued at a time.
			if (Interlocked.CompareExchange (ref m_viewUpdating, 1, 0) == 0) {
				BeginInvokeOnMainThread (SyncRows);
			}
		}

		private void m_cdsMgr_BroadcastConfigurationChanged (IConfigurationChangedArgs e)
		{
			// A broadcast configuration change re-runs the monitored-node update for the current
			// selection.
			BeginInvokeOnMainThread (RefreshMonitoredNodes);
		}

		public void ApplyWindowState (WindowState windowState)
		{
			TableView.SetFrame (windowState.WindowPosition.FrameDefinition (), true);
			TableView.SplitView.DividerLocation = windowState.SplitterBarLocation;
			// The splitter position is copied from DividerLocation after that is set, so both hold
			// the saved value.
			TableView.SplitView.SplitterPosition = TableView.SplitView.DividerLocation;
			TableView.SetColumnDisplayStates (windowState.WindowDetails.ColumnDisplayStates);

			// The cast throws if the saved details are not summary details.
			var windowDetails = (SummaryWindowDetails)windowState.WindowDetails;
			// FocusPeriod is encoded: a positive value is a custom span in milliseconds (30000
			// gives a 30 second custom focus), -1 selects All, -2 selects Session, and 0 or any
			// other negative value leaves the focus mode unchanged.
			if (windowDetails.FocusPeriod > 0) {
				var ts = TimeSpan.FromMilliseconds (windowDetails.FocusPeriod);
				GraphTemporals.FocusMode = QueueSerializer.StreamEditor.Custom;
				GraphTemporals.FocusPeriod = ts;
			} else if (windowDetails.FocusPeriod == -1) {
				GraphTemporals.FocusMode = QueueSerializer.StreamEditor.All;
			} else if (windowDetails.FocusPeriod == -2) {
				GraphTemporals.FocusMode = QueueSerializer.StreamEditor.Session;
			}

			var timeGraphPeriod = windowDetails.TimeGraphViewPeriod;
			// A zero saved graph period keeps the current one.
			if (timeGraphPeriod != TimeSpan.Zero) {
				GraphTemporals.GraphPeriod = windowDetails.TimeGraphViewPeriod;
			}
			ControlPanelController.SetSelectedTimeSpan (TimeSpan.FromMilliseconds (windowDetails.TraceInterval));
			
			var nodes = OptionitemsTableController.ActiveNodes;
			// Reopens time graphs only for saved items marked ShowTimeGraph that match an active
			// node by host ID and session ID, and skips any whose graph is already open.
			foreach (var target in windowDetails.Items) {
				if (!target.ShowTimeGraph)
					continue;
				
				var item = nodes.FirstOrDefault (a => a.Host.HostID == target.HostID && a.SessionId == target.SessionID);
				if (item != null) {
					if (!TgvmCollection.HasTimeGraph (item.Host.HostID, item.CollectorId)) {
						var tgcView = OptionitemsTableController.OpenTimeGraph (item.Host.HostID, item.CollectorId);
						item.Item.HasTimegraph = true;
					}
				}
			}
		}
		
		public override void OnSelectionChanged ()
		{
			base.OnSelectionChanged ();
			// After the base handling, time graphs and toolbar are updated to reflect the new
			// selection.
			UpdateMonitoredNodes (TableView.GetSelectedItems ());
		}

		protected override void ToggleTimeGraph (IHost host, string sessionID)
		{
			// Toggles by closing an open graph or opening a missing one for the host and session.
			if (TgvmCollection.HasTimeGraph (host.HostID, sessionID)) {
				TgvmCollection.CloseTimeGraph (host.HostID, sessionID);
			} else {
				var tgcView = OptionitemsTableController.OpenTimeGraph (host.HostID, sessionID);
			}
		}
		
		protected override void AddTargetFromTextBox ()
		{
			string targetId = ControlPanelController.TargetTextBoxController.Text;
			// Blank or whitespace-only text adds nothing.
			if (!string.IsNullOrWhiteSpace (targetId)) {
				AddTarget (targetId);
			}
		}

		protected override void AddHost (string host)
		{
			AddTarget (host);
		}

		/// <summary>
		/// The whole body is wrapped in try/catch so any failure is reported instead of escaping
		/// this async void method; without entitlement it returns silently.
		/// </summary>
		private async void AddTarget (string host)
		{
			try {
				if (!DatabaseResolver.CurrentLicense.Entitled)
					return;

				TreeNode tgvm;
				try {
					tgvm = TreeNode.Parse (host);
				} catch (SolutionSettings excp) {
					await DiskQueue.ShowAlert (
						TableView,
						LocalizationResources.Strings.InvalidTraceTarget,
						excp.Message,
						NSAlertStyle.Warning);

					return;
				}

				var cancelLookupSource = new CancellationTokenSource ();
				var getHostname = StreamQueue.Resolve (tgvm);
				var hostnameDialog = ShowLookupDialog (cancelLookupSource, tgvm.Target);

				IPAddress ip = null;
				var completed = await Task.WhenAny (getHostname, hostnameDialog);
				if (completed == getHostname) {
					cancelLookupSource.Cancel ();
					try {
						ip = await getHostname;
					} catch (ToolboxSite excp) {
						await DiskQueue.ShowAlert (
							TableView,
							LocalizationResources.Strings.InvalidTraceTarget,
							excp.Message,
							NSAlertStyle.Warning);

						return;
					}
				}

				// Uses the view model's current configuration ID, or the server default when that
				// is null, and the view model's trace interval.
				var newCollector = OptionitemsTableController.AddCollector (tgvm.Target, tgvm.Hostname, ip, 
					OptionitemsTableController.GetConfigurationId () ?? DatabaseResolver.PingServer.GetDefaultConfigID (), OptionitemsTableController.GetTraceInterval (), true);

				// The text box is cleared and the host selected even if AddCollector returned
				// null.
				ControlPanelController.ClearTargetText ();

				// Bring this host and the new connection into view
				SelectHost (tgvm);
			} catch (Exception excp) {
				DriveProvider.Instance.ReportError (excp, false, null, null, null);
			}
		}

		public void AddTarget (IPAddress address)
		{
			// Skips parsing and lookup: the address text is the target, the hostname is null, and
			// a null address throws on ToString.
			var newCollector = OptionitemsTableController.AddCollector (address.ToString (), null, address,
				OptionitemsTableController.GetConfigurationId () ?? DatabaseResolver.PingServer.GetDefaultConfigID (), OptionitemsTableController.GetTraceInterval (), true);
		}
		
		/// <summary>
		/// First marks each open time graph as monitored exactly when its host appears in
		/// changedNodes; with an empty selection all are unmarked and it returns. Then it works out
		/// whether the selected collectors share one configuration ID and one trace interval,
		/// collapsing either to null when they differ. Example: intervals 1 s, 1 s, 2 s give null
		/// and the control panel shows zero; IDs A, A give A, while A, B give null.
		/// </summary>
		void UpdateMonitoredNodes (IEnumerable<EmulatorSettings> changedNodes)
		{
			var maybeUnChangedNodes = TgvmCollection.GetTimeGraphs ();
			foreach (var unChangedNode in maybeUnChangedNodes) {
				if (changedNodes.Any ()) {
					if (changedNodes.Any (ij => ij.Host == unChangedNode.Host))
						unChangedNode.IsMonitored = true;
					else
						unChangedNode.IsMonitored = false;
				} else {
					unChangedNode.IsMonitored = false;
				}
			}

			if (!changedNodes.Any ())
				return;

			var cdsid = changedNodes.First ().Collector.GetConfigurationID ();
			ICollector controller = changedNodes.First ().Collector;
			var refresh = (TimeSpan?)controller.GetTraceInterval ();
			foreach (var ii in changedNodes) {
				var node = TgvmCollection.GetTimeGraph (ii.Host);
				if (node != null)
					node.IsMonitored = true;

				var collectorcdsid = ii.Collector.GetConfigurationID ();
				// Collectors with no configuration ID are skipped entirely, so they count toward
				// neither the interval nor the configuration comparison.
				if (collectorcdsid == null)
					continue;

				// Once refresh is null it stays null, because !HasValue is checked first.
				if (!refresh.HasValue || refresh.Value != ii.Collector.GetTraceInterval ()) {
					refresh = null;
				}

				if (cdsid != collectorcdsid) 
					cdsid = null;
			}

			if (refresh == null) {
				ControlPanelController.SetSelectedTimeSpan (TimeSpan.Zero);
			} else {
				ControlPanelController.SetSelectedTimeSpan (refresh.Value);
			}

			OptionitemsTableController.SetConfiguration (cdsid);
			base.RefreshToolbar ();
		}

		private void ShowTargetWindow (EmulatorSettings item)
		{
			// Activating a row opens the target window for its session when the row maps to a
			// collector view.
			var node = OptionitemsTableController.GetCollectorView (item.Collector.CollectorId, item.Host.HostID);
			if (node != null) {
				var targetWindow = DatabaseResolver.ShowTargetWindow (node.SessionId, null, true);
			}
		}

		protected override void ApplyTraceInterval ()
		{
			base.ApplyTraceInterval ();

			// A zero interval, which UpdateMonitoredNodes shows for mixed selections, leaves the
			// selected collectors' intervals unchanged.
			if (ControlPanelController.TraceInterval == TimeSpan.Zero) {
				return;
			}

			foreach (var node in TableView.GetSelectedItems ())
				node.Collector.SetTraceInterval (OptionitemsTableController.GetTraceInterval ());
		}

		protected override void OnConfigurationSaved (PackageResolver knownCDS)
		{
			base.OnConfigurationSaved (knownCDS);

			// Only when the saved configuration's ID is among the server's configurations does
			// each selected collector take the view model's current configuration ID.
			var sessList = DatabaseResolver.PingServer.GetConfigurations ().FirstOrDefault (a => a.ID == knownCDS.ConfigID);
			if (sessList != null) {
				foreach (var controller in TableView.GetSelectedItems ()) {
					controller.Collector.SetConfiguration (OptionitemsTableController.GetConfigurationId ());
				}
			}
		}

		// update the specified target view model property
		private void Summary_Changed (ReferenceCollection change)
		{
			// Applies one view-model change to the table: updates, pause and start refresh the
			// time-graph flag and the row, an IP change refreshes just the IP cell, removal drops
			// the row and the host's time graph, and addition creates the row and stores it on the
			// node. Change types not listed are ignored.
			var mv = change.TargetItem;
			var sc = change.Change;
			// Row is null until HostAdded or LoadNodes assigns it, which is why most cases check
			// iv first.
			var iv = (DriveService)mv.Row;
			
			switch (sc) {
			case SummaryChangeType.HostUpdated:
			{
				if (iv != null) {
					var cv = TgvmCollection.GetTimeGraph (mv.Host.HostID, mv.CollectorId);
					mv.Item.HasTimegraph = cv != null;
					if (cv != null) {
						// A Hop of 0 is not copied, so the time graph keeps its previous hop.
						if (mv.Item.Hop != 0) {
							cv.Hop = mv.Item.Hop;
						}
					}

					iv.Update (mv.Item);
				}
			} break;
			case SummaryChangeType.HostIPChanged:
			{
				// All three must be non-null; the host's current address is then copied into the
				// item before the cell redraws.
				if ((iv?.IPCell != null) && (mv.Item?.IPAddress != null) && (mv.Host?.IPAddress != null)) {
					mv.Item.IPAddress = mv.Host.IPAddress;
					iv.IPCell.Update (mv.Item);
				}
			} break;
			case SummaryChangeType.HostRemoved:
			{
				TableView.RemoveRow (mv.Item);
				TgvmCollection.RemoveTimeGraph (change.TargetItem.Host);
			} break;
			case SummaryChangeType.HostAdded:
			{
				// update the timegraph availability
				var cv = TgvmCollection.GetTimeGraph (mv.Host.HostID, mv.CollectorId);
				mv.Item.HasTimegraph = cv != null;
				if (cv != null) {
					if (mv.Item.Hop != 0) {
						cv.Hop = mv.Item.Hop;
					}
				}

				var newView = TableView.AddRow (mv.Item, OptionitemsTableController.Statistics);
				mv.Row = newView;
			} break;
			case SummaryChangeType.CollectorPaused:
			{
				if (iv != null) {
					mv.Item.HasTimegraph = TgvmCollection.HasTimeGraph (mv.Host.HostID, mv.CollectorId);
					iv.Update (mv.Item);
				}
			} break;
			case SummaryChangeType.CollectorStarted:
			{
				if (iv != null) {
					mv.Item.HasTimegraph = TgvmCollection.HasTimeGraph (mv.Host.HostID, mv.CollectorId);
					iv.Update (mv.Item);
				}
			} break;
			}
		}

		private void RefreshStatistics ()
		{
			// The table is reset with the view model's statistics object before the view model is
			// asked to refresh it.
			TableView.ResetStatistics (OptionitemsTableController.Statistics);
			OptionitemsTableController.RefreshStatistics ();
		}
		
		private void m_cdsMgr_ConfigurationChanged (string arg1, string arg2)
		{
			// Both configuration-change arguments are ignored; only the title is rebuilt.
			ScheduleTitleUpdate ();
		}

		private void UpdateTitle ()
		{
			TableView.Title = OptionitemsTableController.Title;
		}

		private void UpdateSortInfo ()
		{
			// Sort columns are computed for the current UTC time.
			var sortInfo = TableView.GetSortInfo ();
			sortInfo.Apply (GraphTemporals.GetSortColumns (DateTime.UtcNow));
		}

		// sync the list view with the order of the view model
		private void SyncRows ()
		{
			// Get list of current targets
			var curIds = TableView.Rows;

			// Get mappings between tree IDs and nodes
			var node2Id = curIds.ToDictionary (j => j.Backing, j => j);

			// Get the visible nodes in the view model
			var orderedNodes = OptionitemsTableController.ActiveNodes;

			// Get selection status
			var selectionState = TableView.GetSelectionState ();
			
			// First move nodes which need moving
			for (int vmIndex = 0; vmIndex < orderedNodes.Count; vmIndex++) {
				// Get the tree ID and see if it needs to move
				int localIndex = TableView.Rows.IndexOf (node2Id [orderedNodes [vmIndex].Item]);
				// Reorders rows in place to the view-model order: for each index the matching row,
				// found via the Backing key, is swapped into position, so after step n rows 0 to n
				// match. Example: rows C, A, B with order A, B, C: A swaps to give A, C, B, then B
				// swaps to give A, B, C, and C is already in place. A view-model node without a
				// row makes the dictionary lookup throw.
				if (localIndex >= 0 && localIndex != vmIndex) {
					var temp = TableView.Rows [localIndex];
					TableView.Rows [localIndex] = TableView.Rows [vmIndex];
					TableView.Rows [vmIndex] = temp;
				}
			}
				
			// Reload data with new tree order
			TableView.ReloadData ();
			
			// Sync selected states
			for (int i = 0; i < TableView.Rows.Count; i++) {
				// Selection was captured by row object before the swaps, so it follows each row to
				// its new index; SelectRow passes true to extend rather than replace the
				// selection. The final decrement returns the flag to 0 so the next reorder can
				// queue a sync.
				var item = TableView.Rows [i];
				var seekResult = TableView.IsRowSelected ((nint)i);
				var targetSelected = selectionState [item];
				if (seekResult != targetSelected) {
					if (targetSelected)
						TableView.SelectRow ((nint)i, true);
					else
						TableView.DeselectRow ((nint)i);
				}
			}

			// Done, very important
			Interlocked.Decrement (ref m_viewUpdating);
		}

		private void RefreshMonitoredNodes ()
		{
			// Re-applies monitored state from the table's current selection.
			UpdateMonitoredNodes (TableView.GetSelectedItems ());
		}

		private void LoadViewModel ()
		{
			// Runs on the thread pool from LoadNodes, so it must not touch views.
			OptionitemsTableController.LoadNodes ();
		}
	}
}
