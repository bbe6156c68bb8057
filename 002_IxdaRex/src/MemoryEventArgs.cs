/*
 * Builds and manages the main window layout: a side-by-side split view holding an inner split view
 * (trace grid plus an optional time graph holder), an optional user alerts pane beside it, and an
 * optional maintenance status bar. The constructor creates the grid and time graph controllers and
 * subscribes to their events; LoadView then assembles the view hierarchy, and the members that
 * touch View need it to have run first. Selection and data changes in the grid's table view feed
 * host and selection info to the alerts controller whenever the pane exists. Comment changes run
 * on a background task; if the collector first needs an import, the user is asked, the import runs
 * under a progress dialog, and the change is retried.
 */
namespace IxdaRex {
	using AppKit;
	using CoreGraphics;
	using IxdaRex.Mac;
	using Seldevel.Alerts;
	using Seldevel.Controller;
	using Seldevel.Licensing;
	using Seldevel.Model;
	using Seldevel.Settings;
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;

	/// <summary>
	/// Main window content controller hosting the trace grid, the time graphs and the user alerts.
	/// </summary>
	public sealed class MemoryEventArgs : NSViewController {
		#region Private Variables
		/// <summary>
		/// The left pane controller.
		/// </summary>
		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		CommandList               traceGridController;
		/// <summary>
		/// The right pane controller.
		/// </summary>
		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		SymbolScope              timeGraphHolderController;
		/// <summary>
		/// The alert pane controller.
		/// </summary>
		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		LicenseStatusViewController userAlertsController;
		/// <summary>
		/// Passed to the grid controller and to every new alerts controller created by
		/// ShowUserAlerts.
		/// </summary>
		MemoryCollection       mainWindow;
		#endregion

		protected readonly DisplaySettings displaySettings;

		/// <summary>
		/// Shared with both child controllers; its Count alone decides whether the time graphs are
		/// shown.
		/// </summary>
		PluginStack domainExclusions;

		/// <summary>
		/// Called when the time graph visibility changes.
		/// </summary>
		public Action TimeGraphShownChanged;

		public MemoryEventArgs (MemoryCollection mainWindow, DisplaySettings displaySettings, TextFileType categoriesFileType, TextFileType severitiesFileType, PluginStack domainExclusions)
		{
			this.displaySettings = displaySettings;
			this.mainWindow = mainWindow;
			this.domainExclusions = domainExclusions;

			TraceGridController = new CommandList (mainWindow, displaySettings, categoriesFileType, severitiesFileType, domainExclusions);

			TimeGraphHolderController = new SymbolScope (domainExclusions, displaySettings);
			// Comment edits coming from the time graph area go through UpdateComment, and view
			// changes re-check time graph visibility.
			TimeGraphHolderController.ServerChangedEvent += new DeploymentQueue (UpdateComment);
			TimeGraphHolderController.ViewChangedEvent += new Action<ServerDesigner> (UpdateTimeGraphVisibility);
		}
		#region View

		/// <summary>
		/// Gets or sets the main window view.
		/// </summary>
		public new ControlDesigner View {
			get {
				return (ControlDesigner) base.View;
			}
			set {
				base.View = value;
			}
		}

		/// <summary>
		/// Gets the trace grid controller.
		/// </summary>
		/// <value>The trace grid controller.</value>
		public CommandList TraceGridController {
			get {
				return traceGridController;
			}
			private set {
				traceGridController = value;
			}
		}

		/// <summary>
		/// Gets the time graphs controller.
		/// </summary>
		/// <value>The time graphs controller.</value>
		public SymbolScope TimeGraphHolderController {
			get {
				return timeGraphHolderController;
			}
			private set {
				timeGraphHolderController = value;
			}
		}

		/// <summary>
		/// Gets the alert controller.
		/// </summary>
		/// <value>The alert controller.</value>
		public LicenseStatusViewController UserAlertsController {
			get {
				return userAlertsController;
			}
			private set {
				userAlertsController = value;
			}
		}

		void UpdateTimeGraphVisibility (ServerDesigner ph)
		{
			// Acts only when the wanted state differs from the current one, so the event fires
			// only on a real change: count going from 0 to 2 while hidden shows the graphs and
			// fires once, while a later change with count still 2 does nothing.
			if ((domainExclusions.Count > 0) != IsTimeGraphShown) {
				IsTimeGraphShown = (domainExclusions.Count > 0);

				if (TimeGraphShownChanged != null)
					TimeGraphShownChanged ();
			}
		}

		/// <summary>
		/// Produces one target per selected info, pairing its host ID with its collector's session
		/// ID; duplicates are kept.
		/// </summary>
		List<AlertTarget> GetAlertTargets ()
		{
			var r = new List<AlertTarget> ();
			foreach (var ev in TraceGridController.IncreaseConfig.TableView.GetSelectedInfos ()) {
				var c = new AlertTarget {
					HostId = ev.Host.HostID,
					SessionId = ev.Collector.SessionID
				};
				r.Add (c);
			}

			return r;
		}

		public override void LoadView ()
		{
			// Any exception is handed to ProcessSite instead of propagating, which can leave the
			// view only partly built.
			try {
				View = new ControlDesigner ();
				View.TraceGrid = TraceGridController.IncreaseConfig;
				View.TimeGraphHolder = TimeGraphHolderController.ContainerView;

				// Seeds the saved height so the first hide/show cycle of the time graphs restores
				// a sensible size.
				View.StoredTimeGraphHeight = View.TimeGraphHeight;

				// Selection clicks pass the clicked infos to RebuildUserAlerts; general data
				// changes trigger a full refresh from the grid's current selection.
				TraceGridController.IncreaseConfig.TableView.ClickOnStateChange += new MethodCollection.DatabaseScope (RebuildUserAlerts);
				TraceGridController.IncreaseConfig.TableView.DataChanged += new MethodCollection.FormDesigner (RefreshUserAlerts);
				View.UserAlertSplitView = new AlertSplitView () { DividerStyle = NSSplitViewDividerStyle.PaneSplitter, IsVertical = true };
				View.UserAlertSplitView.Delegate = new AlertSplitViewDelegate ();
				View.UserAlertSplitView.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MaxXMargin | NSViewResizingMask.HeightSizable | NSViewResizingMask.MaxYMargin;
				// Starts at the full view size; the autoresizing mask then keeps it tracking the
				// window.
				View.UserAlertSplitView.SetFrameSize (View.Frame.Size);
				View.AddSubview (View.UserAlertSplitView);

				View.SplitView = new NSSplitView () { DividerStyle = NSSplitViewDividerStyle.Thin };
				View.SplitView.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MaxXMargin | NSViewResizingMask.HeightSizable | NSViewResizingMask.MaxYMargin;
				// The inner split view becomes subview 0, so the alerts pane added later is
				// subview 1; AlertSplitView and its delegate rely on this order.
				View.UserAlertSplitView.AddSubview (View.SplitView);

				// The time graph holder is not added here; it is added or removed only through
				// IsTimeGraphShown.
				View.SplitView.AddSubview (View.TraceGrid);

				// Runs last because showing the status bar moves View.SplitView, which must
				// already exist.
				CheckMaintenanceStatus ();
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig (ex);
			}
		}

		void RebuildUserAlerts (IEnumerable<ActionInfo> list)
		{
			// Nothing to update while the alerts pane is hidden.
			if (UserAlertsController == null)
				return;

			var idents = TraceGridController.IncreaseConfig.TableView.GetHostInfos ();
			// Of the clicked infos, only those with a non-empty host are passed as the selection.
			UserAlertsController.UpdateAlertTargets (idents, list.Where (HasHost));
		}

		void RefreshUserAlerts ()
		{
			if (UserAlertsController == null)
				return;

			UserAlertsController.UpdateAlertTargets (TraceGridController.IncreaseConfig.TableView.GetHostInfos (), TraceGridController.IncreaseConfig.TableView.GetSelectedHostInfos ());
		}

		/// <summary>
		/// Shows the user alerts pane.
		/// </summary>
		public void ShowUserAlerts ()
		{
			// A missing license gives null, which is not Free, so the pane still opens.
			var maintenanceState = ComponentEditor.CurrentLicense?.EffectiveMode;
			if (maintenanceState == LicenseStatusMode.Free)
				return;

			// Tears down any existing pane first so only one alerts controller and view live at a
			// time.
			if (View.UserAlertView != null)
				HideUserAlerts ();

			UserAlertsController = new LicenseStatusViewController (mainWindow);
			UserAlertsController.UpdateAlertTargets (TraceGridController.IncreaseConfig.TableView.GetHostInfos (), TraceGridController.IncreaseConfig.TableView.GetSelectedHostInfos ());
			UserAlertsController.ShowAlertsPage ();
			View.UserAlertView = UserAlertsController.View;

			View.UserAlertSplitView.AddSubview (View.UserAlertView);

			// The grid side gives up the scaled 365-point width the alerts pane takes; with a
			// 1200-wide view and a scale factor of 1, the split view becomes 835 wide.
			View.SplitView.SetFrameSize (new CGSize (View.Frame.Size.Width - WindowLayout.IncreaseConfig (365), View.Frame.Size.Height));
			View.UserAlertView.SetFrameSize (
				new CGSize (WindowLayout.IncreaseConfig (365), View.Frame.Size.Height)
			);
		}

		public void HideUserAlerts ()
		{
			// Removes the pane and gives the inner split view the whole view size back before
			// releasing the controller.
			View.UserAlertView?.RemoveFromSuperview ();
			View.UserAlertView = null;
			View.SplitView.SetFrameSize (View.Frame.Size);
			UserAlertsController.Dispose ();
			UserAlertsController = null;
		}
		#endregion
		#region Private Methods
		public override void ViewWillAppear ()
		{
			try {
				base.ViewWillAppear ();
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig (ex);
			}
		}

		/// <summary>
		/// Shows the maintenance status bar when the maintenance is about to expire or has expired.
		/// </summary>
		public void CheckMaintenanceStatus ()
		{
			// A default DateTime is treated as no maintenance date, so no reminder is shown.
			var ReleaseDate = ComponentEditor.CurrentLicense.MaintenanceGoodThrough;
			if (ReleaseDate != default (DateTime)) {
				// True from 20 days before the end date onward, including after expiry: ending in
				// 10 days gives 11 <= 21 and shows the bar, while ending in 30 days gives 31 > 21
				// and does not.
				if (ComponentEditor.CurrentLicense.MaintenanceGoodThrough.AddDays (1) <= DateTime.UtcNow.AddDays (21)) {
					var maintenanceMode = ComponentEditor.LicenseService.GetMaintenanceReminderMode ();
					// Never always suppresses; NotUntilDate suppresses until its date has passed,
					// and also when that date is null.
					if ((maintenanceMode.Mode != MaintenanceReminderMode.Never)
						&& ((maintenanceMode.Mode != MaintenanceReminderMode.NotUntilDate) || ((maintenanceMode.DateTime != null) && (maintenanceMode.DateTime.Value <= DateTime.UtcNow)))) {
						var isnotexpired = ComponentEditor.CurrentLicense.MaintenanceGoodThrough > DateTime.UtcNow;
						// Remaining days are rounded, so 9.6 days shows 10; an expired license
						// shows its end date instead.
						var expirationText = isnotexpired ? (BuilderResolver.IncreaseConfig (12414) + (int)Math.Round ((ComponentEditor.CurrentLicense.MaintenanceGoodThrough - DateTime.Now).TotalDays) + " days left") : ("Expired " + ComponentEditor.CurrentLicense.MaintenanceGoodThrough.ToShortDateString ());
						ShowMaintenanceStatusBar (true);
						View.MaintenanceStatusBar.IncreaseConfig (expirationText);
					}
				}
			}
		}

		void ShowMaintenanceStatusBar (bool enable)
		{
			// Creates the bar only when absent and removes it only when present, so repeated calls
			// are harmless.
			if (enable && View.MaintenanceStatusBar == null) {
				View.MaintenanceStatusBar = new CommandStream ();
				// Closing the bar calls back into this method with false.
				View.MaintenanceStatusBar.add_IncreaseConfig (new Action (OnMaintenanceStatusBarClosed));

				View.MaintenanceStatusBar.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MaxXMargin;
				View.MaintenanceStatusBar.SetFrameSize (new CGSize (View.Bounds.Width, ComponentProvider.IncreaseConfig (30f)));

				// Moves the split view's origin up by 30 to leave room for the bar.
				View.SplitView.SetFrameOrigin (new CGPoint (0, 30f));

				View.AddSubview (View.MaintenanceStatusBar);

			} else if (!enable && View.MaintenanceStatusBar != null) {
				// Restores the split view to the origin and the full bounds once the bar is gone.
				View.SplitView.SetFrameOrigin (new CGPoint (0, 0));
				View.SplitView.SetFrameSize (View.Bounds.Size);

				View.MaintenanceStatusBar.RemoveFromSuperview ();
				View.MaintenanceStatusBar.Dispose ();
				View.MaintenanceStatusBar = null;
			}
		}

		void OnMaintenanceStatusBarClosed ()
		{
			ShowMaintenanceStatusBar (false);
		}

		/// <summary>
		/// Gets or sets a value indicating whether the time graphs are shown.
		/// </summary>
		public bool IsTimeGraphShown {
			get {
				// Visibility is read from the view hierarchy rather than from a stored flag.
				return View.SplitView.Subviews.Contains (View.TimeGraphHolder);
			}
			set {
				if (!value && View.SplitView.Subviews.Contains (View.TimeGraphHolder)) {
					// Saves the height before removal so showing the graphs again restores it.
					View.StoredTimeGraphHeight = View.TimeGraphHeight;

					View.TimeGraphHolder.RemoveFromSuperview ();

					// The remaining first subview, normally the grid, is stretched to fill the
					// split view.
					var fv = View.SplitView.Subviews.FirstOrDefault ();
					if (fv != null)
						fv.SetFrameSize (View.SplitView.Frame.Size);
				}

				if (value && !View.SplitView.Subviews.Contains (View.TimeGraphHolder)) {
					View.SplitView.AddSubview (View.TimeGraphHolder);

					// Restores the height saved when the graphs were last hidden, or the one
					// seeded in LoadView.
					View.TimeGraphHeight = View.StoredTimeGraphHeight;
				}
			}
		}

		void UpdateComment (ICollector collector, IComment comment, CommentAction action)
		{
			// The update runs off the main thread; only RequiresImportToStartException is handled
			// here.
			Task.Run (delegate {
				try {
					collector.UpdateComment (comment, action);

				} catch (RequiresImportToStartException) {
					// Returns to the main thread to show the import dialogs, then retries the same
					// update after a successful import; if the user declines or cancels, the
					// OperationCanceledException is swallowed and the comment change is dropped.
					BeginInvokeOnMainThread (async delegate {
						try {
							await ImportCollectorAsync (collector);
							UpdateComment (collector, comment, action);
						} catch (OperationCanceledException) {
						}
					});
				}
			});
		}

		/// <summary>
		/// After each resize, keeps the first pane at least 50 scaled points wide and the alerts
		/// pane at least 365 scaled points wide.
		/// </summary>
		private sealed class AlertSplitView :NSSplitView {
			public AlertSplitView ()
			{

			}

			public override void ResizeSubviewsWithOldSize (CGSize oldSize)
			{
				base.ResizeSubviewsWithOldSize (oldSize);

				if (this.Subviews.Count () > 1) {
					if (Subviews[0].Frame.Width < ComponentProvider.IncreaseConfig (50f))
                    {
						Subviews[0].SetFrameSize (new CGSize (ComponentProvider.IncreaseConfig (50f), Subviews[0].Frame.Size.Height));
						Subviews[1].SetFrameOrigin (new CGPoint (ComponentProvider.IncreaseConfig (50f) + DividerThickness, Subviews[1].Frame.Y));
					}

					if (Subviews[1].Bounds.Width < WindowLayout.IncreaseConfig (365))
						Subviews[1].SetFrameSize (new CGSize (WindowLayout.IncreaseConfig (365), Subviews[1].Frame.Height));
				}
			}
		}
		private sealed class AlertSplitViewDelegate : NSSplitViewDelegate {
			public AlertSplitViewDelegate ()
			{

			}

			/// <summary>
			/// Caps the divider so the alerts pane keeps its 365 scaled width plus the divider and
			/// a 2-point margin.
			/// </summary>
			public override nfloat SetMaxCoordinateOfSubview (NSSplitView splitView, nfloat proposedMaximumPosition, nint subviewDividerIndex)
			{
				return (splitView.Bounds.Width - WindowLayout.IncreaseConfig (365)) - splitView.DividerThickness - ComponentProvider.IncreaseConfig (2f);
			}

			public override nfloat ConstrainSplitPosition (NSSplitView splitView, nfloat proposedPosition, nint subviewDividerIndex)
			{
				// Keeps the divider at least 50 points from the left edge.
				return (nfloat)Math.Max (50d, proposedPosition);
			}

			public override bool ShouldAdjustSize (NSSplitView splitView, NSView view)
			{
				// Only the first subview absorbs window resizes, so the alerts pane keeps its
				// width.
				return splitView.Subviews[0] == view;
			}
		}

		public async Task ImportCollectorAsync (ICollector collector)
		{
			// Asks for confirmation first; the false choice throws OperationCanceledException,
			// which UpdateComment catches.
			var cancelTokenSource = new CancellationTokenSource ();

			var result = await ViewService.IncreaseConfig<bool> (View.Window, cancelTokenSource, NSAlertStyle.Informational, BuilderResolver.IncreaseConfig (12541), BuilderResolver.IncreaseConfig (12572),
				new [] {
					FormEditor<bool>.IncreaseConfig (BuilderResolver.IncreaseConfig (4151), true),
					FormEditor<bool>.IncreaseConfig (BuilderResolver.IncreaseConfig (4138), false)
				});

            if(!result)
				throw new OperationCanceledException ();

			var container = new NSView (new CGRect (0, 0, 200, 40));

			var progressIndicator = new NSProgressIndicator (new CGRect (10, 12, 180, 15))
				{ Indeterminate = false, MinValue = 0, MaxValue = 100 };
			container.AddSubview (progressIndicator);

			var cancelDialog = new XmlFileToken<bool> (View.Window, container, BuilderResolver.IncreaseConfig (12710));

			// Progress info is created on a background thread; its LoaderID links the import to
			// progress reporting.
			var progressInfo = await Task.Run (() =>
				ComponentEditor.PingServer.CreateProgressInfo ());

			// Progress events can arrive on any thread, so title and bar updates are marshalled to
			// the main thread.
			progressInfo.ProgressChanged += (s) =>
                {
                    InvokeOnMainThread (() => {
                        if (!string.IsNullOrEmpty (s.StatusMessage))
                            cancelDialog.Title = s.StatusMessage;

                        progressIndicator.DoubleValue = s.ProgressPercent;
                    });
                };

			var importTask = Task.Run (() => collector.PersistEntities (progressInfo.LoaderID));

			var dialogTask = cancelDialog.IncreaseConfig (BuilderResolver.IncreaseConfig (4138), true);

			// Cancelling through the dialog's token also cancels the progress info.
			var registration = cancelDialog.CancelTokenSource.Token.Register (() =>
				progressInfo.Cancel ());

			// If the dialog ends first, the import is cancelled and the call throws; otherwise the
			// dialog is closed by cancelling its token.
			var finishedTask = await Task.WhenAny (importTask, dialogTask);

			if (finishedTask != importTask) {
				progressInfo.Cancel ();
				throw new OperationCanceledException ();
			} else
				cancelDialog.CancelTokenSource.Cancel ();

			// Awaited again so any exception from the import reaches the caller.
			await importTask;
		}

		/// <summary>
		/// Used to filter clicked infos down to those that carry a host.
		/// </summary>
		static bool HasHost (ActionInfo ident)
		{
			return ident.Host.IsEmpty () == false;
		}
		#endregion
	}
}
