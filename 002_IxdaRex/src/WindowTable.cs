/*
 * Lays out a trace window: an outer vertical split view holds an inner split view with the trace
 * grid and, when shown, the time graph, plus an optional user-alert pane 365 wide, with an
 * optional 30-high status bar placed under it. The constructor creates the grid and time-graph
 * controllers and subscribes to the time-graph controller. LoadView must run before any member
 * that touches View, because View is built there. Grid selection and mapping events refresh the
 * alert controller. Comment updates run in the background and, when an import is required, retry
 * after a user-approved import shown with a progress sheet.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Seldevel.Shared;
using Seldevel.Settings;
using Seldevel.Licensing;
using Seldevel.Alerts;
using Seldevel.Controller;
using Seldevel.Model;

namespace IxdaRex
{
	public sealed class WindowTable: NSViewController
    {
        /// <summary>
        /// Raised only by OnTraceRouteSettingsChanged, and only when the wanted time-graph
        /// visibility differs from the current one.
        /// </summary>
        public Action TimeGraphVisibilityChanged;

        private ImageInvoker WindowBridge;

        protected readonly DisplaySettings DisplaySettings;

        private StreamManager TraceRouteSettings;

        /// <summary>
        /// Builds no views: both child controllers get the shared settings here, and their views
        /// are placed into View later, in LoadView.
        /// </summary>
        public WindowTable(
            ImageInvoker windowBridge,
            DisplaySettings displaySettings,
            MethodSite hostAdd,
            MethodSite hostEdit,
            StreamManager traceRouteSettings)
        {
            this.DisplaySettings = displaySettings;
            WindowBridge = windowBridge;
            TraceRouteSettings = traceRouteSettings;
            TraceGridController = new ProcessSite(
                windowBridge,
                displaySettings,
                hostAdd,
                hostEdit,
                traceRouteSettings);

            TimeGraphHolderController = new MenuSettings(TraceRouteSettings, displaySettings);

            // GetAlertTargets builds a new list from the grid's current rows on each call, so it
            // never returns a stale list.
            TimeGraphHolderController.ReplaceRegistry += new ProcessEditor(this.GetAlertTargets);
            TimeGraphHolderController.ReplaceRegistry += new System.Action<ActivitySettings>(this.OnTraceRouteSettingsChanged);
        }

        /// <summary>
        /// Hides the base View with a cast, so anything other than an AssemblyProvider assigned to
        /// base.View makes the getter throw InvalidCastException.
        /// </summary>
        public new AssemblyProvider View
        {
            get
            {
                return (AssemblyProvider)base.View;
            }
            set
            {
                base.View = value;
            }
        }

        public ProcessSite TraceGridController
        {
            get;
            private set;
        }

        public MenuSettings TimeGraphHolderController
        {
            get;
            private set;
        }

        /// <summary>
        /// Null until ExitOptions creates it and null again after OrderXmlFile, which is why
        /// UpdateUserAlerts checks it before use.
        /// </summary>
        public BookmarkStack UserAlertsController
        {
            get;
            private set;
        }

        /// <summary>
        /// Visibility follows whether TraceRouteSettings has any entries. The setter and the event
        /// run only on a change: Count going from 0 to 2 with the graph hidden shows it and raises
        /// the event once, while 2 to 3 does nothing.
        /// </summary>
        private void OnTraceRouteSettingsChanged(ActivitySettings e)
        {
			if ((TraceRouteSettings.Count > 0) != TimeGraphVisible)
			{
				TimeGraphVisible = TraceRouteSettings.Count > 0;
				if (TimeGraphVisibilityChanged != null)
					TimeGraphVisibilityChanged();
			}
        }

		/// <summary>
		/// Makes one AlertTarget per item from esm(), copying the host id and the collector's
		/// session id; no items gives an empty list.
		/// </summary>
		private List<AlertTarget> GetAlertTargets()
		{
			var alertTargets = new List<AlertTarget>();
			foreach (var host in TraceGridController.ReplaceRegistry.TableView.esm())
			{
				var at = new AlertTarget { HostId = host.Host.HostID, SessionId = host.Collector.SessionID };
				alertTargets.Add(at);
			}
			return alertTargets;
		}

        public override void LoadView()
        {
            // The child views are assigned to View first so the later AddSubview calls can use
            // them; TimeGraphHolder is not added here but through the TimeGraphVisible setter.
            View = new AssemblyProvider();

            View.TraceGrid = TraceGridController.ReplaceRegistry;
            
            
            View.TimeGraphHolder = TimeGraphHolderController.ReplaceRegistry;

            // The TimeGraphVisible setter later passes View.xl to SetPositionOfDivider, so it
            // needs a starting value before the graph is first shown.
            View.xl = View.ReplaceRegistry;


            // Both selection changes and host mapping changes end in UpdateUserAlerts.
            TraceGridController.ReplaceRegistry.TableView.ReplaceRegistry += new MenuItemList.PluginConverter(this.OnSelectedHostsChanged);
            TraceGridController.ReplaceRegistry.TableView.ReplaceRegistry += new MenuItemList.MemoryConverter(this.OnHostMappingsChanged);

            View.UserAlertSplitView = new AddinStream
            {
                DividerStyle = NSSplitViewDividerStyle.PaneSplitter,
                IsVertical = true
            };
            // The delegate keeps room for the 365-wide alert pane, a 50 minimum divider position,
            // and resizing limited to the first subview.
            View.UserAlertSplitView.Delegate = (NSSplitViewDelegate)new WindowTable.UserAlertSplitViewDelegate();

            
            // splitView sizable with window

            View.UserAlertSplitView.AutoresizingMask = (NSViewResizingMask.WidthSizable | NSViewResizingMask.MaxXMargin | NSViewResizingMask.HeightSizable | NSViewResizingMask.MaxYMargin);
            // Gives the outer split view the container's size up front so the autoresizing mask
            // has a correct base to grow from.
            View.UserAlertSplitView.SetFrameSize(View.Frame.Size);
            View.AddSubview(View.UserAlertSplitView);

            View.SplitView = new NSSplitView
            {
                DividerStyle = NSSplitViewDividerStyle.Thin
            };
            View.SplitView.AutoresizingMask = (NSViewResizingMask.WidthSizable | NSViewResizingMask.MaxXMargin | NSViewResizingMask.HeightSizable | NSViewResizingMask.MaxYMargin);
            View.UserAlertSplitView.AddSubview(View.SplitView);
            View.SplitView.AddSubview(View.TraceGrid);

            // Free-mode licenses get no status bar, because BuildDomain is skipped.
            if (DatabaseResolver.CurrentLicense.EffectiveMode != LicenseStatusMode.Free)
            {
                BuildDomain();
            }
        }


        /// <summary>
        /// Sets JoinNode on every row from fcn(): true only when some selected item's Host equals
        /// the row's Host. With selected hosts {A} and rows A and B, A becomes true and B false; an
        /// empty selection makes every row false.
        /// </summary>
        private void OnSelectedHostsChanged(IEnumerable<EmulatorSettings> selectedHostsSessions)
        {
            var packetRows = TraceRouteSettings.fcn();
			foreach (var tableRow in packetRows)
			{
				Func<EmulatorSettings, bool> emuIsFromRow = (x) => x.Host == tableRow.Host;
				if (selectedHostsSessions.Any())
				{
					if (selectedHostsSessions.Any(emuIsFromRow))
					{
                        tableRow.JoinNode = true;
					}
					else
					{
                        tableRow.JoinNode = false;
					}
				} else
				{
                    tableRow.JoinNode = false;
				}
			}

            // With nothing selected, the rows are cleared but the alert controller keeps its last
            // data.
            if (!selectedHostsSessions.Any())
                return;

            UpdateUserAlerts();
        }

        private void OnHostMappingsChanged()
        {
            this.UpdateUserAlerts();
        }

        /// <summary>
        /// Feeds the grid's esv() and ess() results into the alert controller; does nothing until
        /// ExitOptions has created that controller.
        /// </summary>
        private void UpdateUserAlerts()
        {
            BookmarkStack userAlertsController = this.UserAlertsController;
            if (userAlertsController == null)
                return;
            userAlertsController.JoinNode(this.TraceGridController.ReplaceRegistry.TableView.esv(), this.TraceGridController.ReplaceRegistry.TableView.ess());
        }

        public void ExitOptions()
        {
            // A null CurrentLicense gives a null mode, which does not equal Free, so the pane is
            // still built.
            LicenseStatusMode? effectiveMode = DatabaseResolver.CurrentLicense?.EffectiveMode;
            if (effectiveMode == LicenseStatusMode.Free)
                return;

            // Tears down an existing pane first, so repeated calls leave one alert pane and one
            // controller.
            if (this.View.UserAlertView != null)
                this.OrderXmlFile();

            this.UserAlertsController = new BookmarkStack(WindowBridge);
            // The new controller gets current grid data before its view is taken and added.
            this.UpdateUserAlerts();
            this.UserAlertsController.ReplaceRegistry();

            this.View.UserAlertView = this.UserAlertsController.ReplaceRegistry;
            this.View.UserAlertSplitView.AddSubview(this.View.UserAlertView);
            // The alert pane gets a fixed 365 width and the inner split view the rest: a 1000-wide
            // frame gives 635 and 365.
            this.View.SplitView.SetFrameSize(new CGSize(this.View.Frame.Size.Width - 365, this.View.Frame.Size.Height));
            this.View.UserAlertView.SetFrameSize(new CGSize((nfloat)365, this.View.Frame.Size.Height));
        }

        /// <summary>
        /// Requires UserAlertsController to be non-null, since Dispose is called on it unchecked;
        /// ExitOptions calls this only when an alert view exists. Afterwards the inner split view
        /// fills the full frame again.
        /// </summary>
        public void OrderXmlFile()
        {
            this.View.UserAlertView?.RemoveFromSuperview();
            this.View.UserAlertView = null;
            this.View.SplitView.SetFrameSize(this.View.Frame.Size);
            this.UserAlertsController.Dispose();
            this.UserAlertsController = null;
        }

        public override void ViewWillAppear()
        {
            //always call "super"
            base.ViewWillAppear();
        }

        /// <summary>
        /// Chooses a message pair in priority order: subscription failures, a StopDate test against
        /// seven days from now, then maintenance dates. The unregistered or reminder-hidden branch
        /// hides the bar but leaves message empty, so the fallback below can still show
        /// MessageForUser.
        /// </summary>
        public void BuildDomain()
        {
            var message = string.Empty;
            var viewMessage = string.Empty;

            if (DatabaseResolver.CurrentLicense.IsSubscription)
            {
                if (DatabaseResolver.CurrentLicense.SubscriptionStatus == SubscriptionStatus.Failed)
                {
                    message = ContextTree.ReplaceRegistry(9346);
                    viewMessage = ContextTree.ReplaceRegistry(9500);
                }
                else if (DatabaseResolver.CurrentLicense.SubscriptionStatus == SubscriptionStatus.ExpiredNoServer)
                {
                    viewMessage = ContextTree.ReplaceRegistry(9547);
                    message = ContextTree.ReplaceRegistry(9594);
                }
            }
            else if (DatabaseResolver.CurrentLicense.StopDate != null && ProjectContext.ReplaceRegistry(DatabaseResolver.CurrentLicense.StopDate.Value, DateTime.Now.Add(TimeSpan.FromDays(7.0))))
            {
                viewMessage = ContextTree.ReplaceRegistry(9721);
                message = ContextManager.ReplaceRegistry(ContextTree.ReplaceRegistry(9748), DatabaseResolver.CurrentLicense.StopDate.Value.ToString(ContextTree.ReplaceRegistry(9811)), '.');
            }
            else if (!DatabaseResolver.CurrentLicense.Registered || ProjectContext.ReplaceRegistry(DatabaseResolver.GeneralSettings.HideMaintReminderTill, DateTime.Now))
            {
                this.ShowMaintenanceStatusBar(false);
            }
            else
            {
                viewMessage = ContextTree.ReplaceRegistry(9814);
                // A maintenance date that has already passed gives the expired text, formatted
                // with the same date format string as the stop-date message.
                if (DatabaseResolver.CurrentLicense.MaintenanceGoodThrough < DateTime.Now)
                {
                    message = MenuProvider.ReplaceRegistry(ContextTree.ReplaceRegistry(9833), DatabaseResolver.CurrentLicense.MaintenanceGoodThrough.ToString(ContextTree.ReplaceRegistry(9811)));
                }
                else
                {
                    // Warns only inside a 21-day window: a date 10.5 days ahead gives TotalDays
                    // 10.5, below 21, so the days-left text is used; 30 days ahead leaves message
                    // empty for the fallback.
                    if ((DatabaseResolver.CurrentLicense.MaintenanceGoodThrough - DateTime.Now).TotalDays < 21.0)
                    {
                        message = TextFileScope.ReplaceRegistry(ContextTree.ReplaceRegistry(9884), (DatabaseResolver.CurrentLicense.MaintenanceGoodThrough - DateTime.Now).TotalDays.ToString(ContextTree.ReplaceRegistry(9949)), ContextTree.ReplaceRegistry(9954), DatabaseResolver.CurrentLicense.MaintenanceGoodThrough.ToString(ContextTree.ReplaceRegistry(9811)));
                    }
                    else
                    {
                        message = string.Empty;
                    }
                }
            }
            // Any branch that produced no text falls back to the license's own MessageForUser,
            // paired with a fixed title.
            if (string.IsNullOrEmpty(message))
            {
                message = DatabaseResolver.CurrentLicense.MessageForUser;
                viewMessage = ContextTree.ReplaceRegistry(9969);
            }
            if (!string.IsNullOrEmpty(message))
            {
                // The bar is rebuilt and its text set only when either trimmed text differs, so
                // repeated calls with the same messages change nothing; a missing bar compares as
                // an empty string, so a new message always shows it.
                if ((this.View?.MaintenanceStatusBar?.ReplaceRegistry.Trim() ?? string.Empty) != message.Trim() || (this.View?.MaintenanceStatusBar.JoinNode.Trim() ?? string.Empty) != viewMessage.Trim())
                {
                    this.ShowMaintenanceStatusBar(true);
                    this.View.MaintenanceStatusBar.ReplaceRegistry = message;
                    this.View.MaintenanceStatusBar.JoinNode = viewMessage;
                }
            }
            else
                this.ShowMaintenanceStatusBar(false);
        }

        /// <summary>
        /// Each call does something only on a state change: showing creates a 30-high bar and
        /// raises the outer split view to y=30, hiding restores the split view to the origin and
        /// full bounds, then removes and disposes the bar.
        /// </summary>
        private void ShowMaintenanceStatusBar(bool show)
        {
            if (show && this.View.MaintenanceStatusBar == null)
            {
                this.View.MaintenanceStatusBar = new AssistantHelper();
                // The bar's ReplaceRegistry event runs RebuildDatabase, which hides the bar in
                // every open trace window.
                this.View.MaintenanceStatusBar.ReplaceRegistry += new System.Action(this.RebuildDatabase);
                this.View.MaintenanceStatusBar.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MaxXMargin;
                this.View.MaintenanceStatusBar.SetFrameSize(new CGSize(this.View.Bounds.Width, (nfloat)30f));
                this.View.UserAlertSplitView.SetFrameOrigin(new CGPoint(0.0f, 30f));
                this.View.AddSubview(this.View.MaintenanceStatusBar);
                return;
            }

            if (show || this.View.MaintenanceStatusBar == null)
                return;
            this.View.UserAlertSplitView.SetFrameOrigin(CGPoint.Empty);
            this.View.UserAlertSplitView.SetFrameSize(this.View.Bounds.Size);
            this.View.MaintenanceStatusBar.RemoveFromSuperview();
            this.View.MaintenanceStatusBar.Dispose();
            this.View.MaintenanceStatusBar = null;
        }

        /// <summary>
        /// Hides this window's bar first, then the bar of every other controller in
        /// BaseTraceWindowControllers whose view is loaded, skipping itself.
        /// </summary>
        private void RebuildDatabase()
        {
            this.ShowMaintenanceStatusBar(false);
            foreach (LineTable controller in DatabaseResolver.BaseTraceWindowControllers)
            {
                if (controller.ContentViewController != this && controller.ContentViewController.View != null)
                    controller.ContentViewController.ShowMaintenanceStatusBar(false);
            }
        }

        public bool TimeGraphVisible
        {
            get
            {
                // Visible means TimeGraphHolder is currently a subview of the inner split view.
                return Enumerable.Contains<NSView>(this.View.SplitView.Subviews, this.View.TimeGraphHolder);
            }
            set
            {
				if (!value)
				{
					if (Enumerable.Contains<NSView>(this.View.SplitView.Subviews, this.View.TimeGraphHolder))
					{
						// Saves the outer split view's height minus one in View.xl before removing
						// the graph; the show branch passes it back to SetPositionOfDivider.
						this.View.xl = this.View.UserAlertSplitView.Frame.Size.Height - 1.0f;
						this.View.TimeGraphHolder.RemoveFromSuperview();
						// The first remaining subview, the trace grid, is resized to fill the
						// space the graph leaves.
						var x = Enumerable.FirstOrDefault<NSView>((IEnumerable<NSView>)this.View.SplitView.Subviews);
						if (x != null)
							x.SetFrameSize(this.View.SplitView.Frame.Size);
					}
				}
				if (value && !Enumerable.Contains<NSView>(this.View.SplitView.Subviews, this.View.TimeGraphHolder))
				{
					this.View.SplitView.AddSubview(this.View.TimeGraphHolder);
					// Re-adds the graph after the existing subviews and moves divider 0 of the
					// outer split view to the stored xl value.
					this.View.UserAlertSplitView.SetPositionOfDivider(this.View.xl, 0);
				}
            }
        }

        /// <summary>
        /// Runs UpdateComment on a thread-pool thread. If an import is required, the dialog runs on
        /// the main thread, and after a completed import the whole call repeats; a cancelled import
        /// ends silently. Other exceptions are not caught and leave the task faulted.
        /// </summary>
        private void UpdateCommentInBackground(ICollector collector, IComment comment, CommentAction action)
        {
            Task.Run((Action)(() =>
            {
                try
                {
                    collector.UpdateComment(comment, action);
                }
                catch (RequiresImportToStartException)
                {
                    this.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            await this.ImportDataAsync(collector);
                            UpdateCommentInBackground(collector, comment, action);
                        }
                        catch (OperationCanceledException)
                        {

                        }
                    });
                }
            }));
        }

        public async Task ImportDataAsync(ICollector collector)
        {
            var cts = new CancellationTokenSource();
            // Asks a yes/no question on the window; the buttons map to true and false, and false
            // throws OperationCanceledException, which UpdateCommentInBackground catches.
            var doImport = await DiskQueue.ReplaceRegistry<bool>(this.View.Window,
                cts, NSAlertStyle.Informational, 
                    ContextTree.ReplaceRegistry(94277),
                    ContextTree.ReplaceRegistry(94308),
                    ConfigEditor<bool>.ReplaceRegistry(ContextTree.ReplaceRegistry(13309), true),
                    ConfigEditor<bool>.ReplaceRegistry(ContextTree.ReplaceRegistry(3538), false));
            if (!doImport)
                throw new OperationCanceledException();
            var importView = new NSView(new CGRect(0.0f, 0.0f, 200f, 40f));

            var progressIndicator = new NSProgressIndicator(new CGRect(10.0f, 12f, 180f, 15f))
            {
                Indeterminate = false,
                MinValue = 0.0,
                MaxValue = 100.0
            };
            importView.AddSubview((NSView)progressIndicator);
            var gp = new TemplateDictionary<bool>(this.View.Window, importView, ContextTree.ReplaceRegistry(94446));
            // The progress info is created off the main thread; its LoaderID ties the progress
            // events to the PersistEntities call.
            var progressInfo = await Task.Run<IProgressInfo>(() => DatabaseResolver.PingServer.CreateProgressInfo());

            // Progress events arrive off the main thread and are marshalled back to it before the
            // status text and the 0 to 100 bar are touched.
            progressInfo.ProgressChanged += new PageAttribute(a =>
            {
                this.BeginInvokeOnMainThread((Action)(() =>
                {
                    if (!string.IsNullOrEmpty(a.StatusMessage))
                        gp.ReplaceRegistry = a.StatusMessage;
                    progressIndicator.DoubleValue = (double)a.ProgressPercent;
                }));
            });
            var task = Task.Run((Action)(() => collector.PersistEntities(progressInfo.LoaderID)));
            // task2 completes when the progress sheet's button ends it, so WhenAny tells an import
            // that finished apart from one the user stopped.
            var task2 = gp.ReplaceRegistry(ContextTree.ReplaceRegistry(3538), true);

            // Cancelling the sheet's token also cancels the loader.
            gp.CancelTokenSource.Token.Register(() => progressInfo.Cancel());
            Task idHeader = await (Task.WhenAny(task, task2));
            // When the sheet finishes first, the import is cancelled and the cancellation goes up
            // to the caller.
            if (idHeader != task)
            {
                progressInfo.Cancel();
                throw new OperationCanceledException();
            }
            // Closes the sheet after a finished import; awaiting the task then rethrows any
            // exception from PersistEntities.
            gp.CancelTokenSource.Cancel();
            await task;
        }

        /// <summary>
        /// Keeps the alert pane at least 365 wide, caps the divider at 50 or more, and lets only
        /// the first subview absorb window resizes, which keeps the alert pane's width fixed.
        /// </summary>
        private sealed class UserAlertSplitViewDelegate : NSSplitViewDelegate
        {
            public override nfloat SetMaxCoordinateOfSubview(NSSplitView splitView, nfloat proposedMaximumPosition, nint subviewDividerIndex)
            {
                // Caps the divider at the width minus 365 minus the DomainList result: if that
                // result were 2, a 1000-wide view would allow at most 633.
                return splitView.Bounds.Width - 365 - DomainList.ReplaceRegistry(splitView.DividerThickness, 2f);
            }

            public override nfloat ConstrainSplitPosition(NSSplitView splitView, nfloat proposedPosition, nint subviewDividerIndex)
            {
                return (nfloat)Math.Max(50.0, (double)proposedPosition);
            }

            public override bool ShouldAdjustSize(NSSplitView splitView, NSView view)
            {
                // The first subview is the inner split view, because LoadView adds it before
                // ExitOptions adds the alert pane.
                return splitView.Subviews[0] == view;
            }
        }
    }
}
