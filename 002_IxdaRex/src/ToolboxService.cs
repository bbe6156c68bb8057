/*
 * Controls a graph view built from stacked layers that all share one NodeDesigner and one
 * ConnectionStack. LoadView builds the root QueueFactory, adds its layers and wires their events,
 * then subscribes to NodeDesigner and settings events and attaches the context menu. Most events
 * become redraw, layout or scroll updates queued with BeginInvokeOnMainThread. One handler also
 * caps the visible time span by license mode. Context-menu actions create, edit or delete comments
 * through a modal dialog and pass the result to kj, which has to be assigned from outside before
 * any comment action runs.
 */
using System;
using System.Threading.Tasks;
using Chronic;
using CoreGraphics;
using Seldevel;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Settings;
using LocalizationResources;

namespace IxdaRex
{
    public sealed partial class ToolboxService : AppKit.NSViewController
    {
        #region Properties

        /// <summary>
        /// Typed access to View. The getter casts, so it throws InvalidCastException if View holds
        /// anything but a QueueFactory. Every other member reaches the layers through it, so
        /// nothing here works before LoadView has assigned it.
        /// </summary>
        public QueueFactory ReplaceRegistry
        {
            get { return (QueueFactory)View; }
            set { View = value; }
        }

        public NodeDesigner TimeGraphVM { get; private set; }

        public bool ForSummary { get; set; }

        #endregion

        #region Fields
        /// <summary>
        /// Created once in the constructor and handed to the root view and to every layer built in
        /// LoadView, so they all share one instance. Its addressHandle raises the settings change
        /// that leads to relayout.
        /// </summary>
        private ConnectionStack graphContext;
        private SymbolStream contextMenu;
        private readonly DisplaySettings graphDisplaySettings;

        /// <summary>
        /// Public so whoever opens this view can set it. EnsureHistoryEditor throws while it is
        /// null, which stops comment create, edit and delete.
        /// </summary>
        public ProcessEditor kj;

        /// <summary>
        /// The comment that OnEditComment and OnDeleteComment act on; both read it without a null
        /// check.
        /// </summary>
        private IComment selectedComment;

        #endregion

        #region Constructors

        /// <summary>
        /// Only stores the model and builds graphContext; no view exists until LoadView runs.
        /// </summary>
        public ToolboxService (NodeDesigner timeGraphVM, DisplaySettings displaySettings) : base ()
        {
            graphDisplaySettings = displaySettings;
            TimeGraphVM = timeGraphVM;

            // Each of the two lambdas returns the constant 1 whenever it is called.
            graphContext = new ConnectionStack (displaySettings, timeGraphVM, new ConnectionStack.PartitionContext (() => 1), new ConnectionStack.MemoryManager (() => 1));
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// AppKit calls this the first time View is needed. Each layer is added right after it is
        /// created, and AppKit draws later subviews above earlier ones, so this order stacks
        /// HighlightedView at the bottom and TickMarksView on top. SubscribeToEvents and
        /// CreateContextMenu come last because their handlers and the Menu assignment dereference
        /// the root view and its layers.
        /// </summary>
        public override void LoadView ()
        {
            ReplaceRegistry = new QueueFactory (TimeGraphVM, graphContext);

            ReplaceRegistry.NavigateBookmark += OnNavigatorRefresh;
            ReplaceRegistry.JoinNode += OnNavigatorRequested;
            ReplaceRegistry.OrderXmlFile += OnDateSelected;
            ReplaceRegistry.ChangeSelection += OnRightClickDateChanged;

            ReplaceRegistry.HighlightedView = new VectorStack (ReplaceRegistry, TimeGraphVM, graphContext);
            ReplaceRegistry.AddSubview (ReplaceRegistry.HighlightedView);

            ReplaceRegistry.BackgroundView = new Domain (ReplaceRegistry, TimeGraphVM, graphContext);
            ReplaceRegistry.AddSubview (ReplaceRegistry.BackgroundView);

            ReplaceRegistry.LatenciesView = new PaneHelper (ReplaceRegistry, TimeGraphVM, graphContext);
            ReplaceRegistry.AddSubview (ReplaceRegistry.LatenciesView);

            ReplaceRegistry.JitterView = new TreeNodeList (ReplaceRegistry, TimeGraphVM, graphContext);
            ReplaceRegistry.AddSubview (ReplaceRegistry.JitterView);

            // Hooked only once JitterView exists; each update of its buttons passes LabelsView to
            // Node.ReplaceRegistry.
            ReplaceRegistry.JitterView.ButtonsUpdated += OnJitterButtonsUpdated;

            ReplaceRegistry.QuickLiveScrollView = new StoreStream (ReplaceRegistry, TimeGraphVM, graphContext);
            ReplaceRegistry.AddSubview (ReplaceRegistry.QuickLiveScrollView);

            ReplaceRegistry.QuickLiveScrollView.DoubleClick += OnQuickLiveScrollDoubleClick;

            ReplaceRegistry.FocusView = new PackageStack (ReplaceRegistry, TimeGraphVM, graphContext);
            ReplaceRegistry.AddSubview (ReplaceRegistry.FocusView);

            ReplaceRegistry.NavigatorView = new StreamDesigner (ReplaceRegistry, TimeGraphVM, graphContext);
            ReplaceRegistry.AddSubview (ReplaceRegistry.NavigatorView);

            ReplaceRegistry.LabelsView = new DirectoryHelper (ReplaceRegistry, TimeGraphVM, graphContext);
            ReplaceRegistry.AddSubview (ReplaceRegistry.LabelsView);

            ReplaceRegistry.TickMarksView = new DriveAttribute (ReplaceRegistry, TimeGraphVM, graphContext);
            ReplaceRegistry.AddSubview (ReplaceRegistry.TickMarksView);

            SubscribeToEvents ();
            CreateContextMenu ();
        }

        #endregion

        #region Private Methods

        private void OnJitterButtonsUpdated ()
        {
            Node.ReplaceRegistry (this.ReplaceRegistry.LabelsView);
        }

        private void SubscribeToEvents ()
        {
            // Several events bind to different OnTimeGraphChanged overloads; C# picks the one
            // whose parameters match each event's delegate type. Most of these handlers only queue
            // work with BeginInvokeOnMainThread, so views are touched on the main thread whichever
            // thread raises the event.
            graphContext.addressHandle.Changed += OnDisplaySettingsChanged;

            TimeGraphVM.TPingRetried += OnTimeGraphChanged;
            TimeGraphVM.GraphTemporals.StatusChanged += OnGraphTemporalsStatusChanged;
            TimeGraphVM.ProcessCompleted += OnTimeGraphChanged;
            TimeGraphVM.ProgressUpdated += OnTimeGraphChanged;
            TimeGraphVM.TPingResultsKnown += OnTimeGraphChanged;
            TimeGraphVM.Stopped += OnStopped;
            TimeGraphVM.SessionLoaded += OnTimeGraphChanged;
            TimeGraphVM.LivePingingChanged += OnTimeGraphChanged;
        }

        /// <summary>
        /// Unlike most handlers, this one calls into HighlightedView directly on the raising
        /// thread: ReplaceRegistry when live pinging is on, JoinNode otherwise.
        /// </summary>
        private void OnTimeGraphChanged (NodeDesigner timeGraphVM)
        {
            if (timeGraphVM.IsLivePingingEnabled)
                this.ReplaceRegistry.HighlightedView.ReplaceRegistry ();
            else
                this.ReplaceRegistry.HighlightedView.JoinNode ();
        }

        private void UpdateQuickLiveScrollLater ()
        {
            BeginInvokeOnMainThread (UpdateQuickLiveScroll);
        }

        /// <summary>
        /// Caps the visible span by license mode before redrawing: Free at 10 minutes with a nag,
        /// Standard at 48 hours, Professional at 7 days; other modes are not capped. The
        /// comparisons are strict, so exactly 10 minutes passes, while a Standard span of 72 hours
        /// is cut to 48.
        /// </summary>
        private void OnTimeGraphChanged (NodeDesigner timeGraphVM, DateTime utcEnd, TimeSpan currentDuration)
        {
            if (DatabaseResolver.CurrentLicense.EffectiveMode == LicenseStatusMode.Free) {
                // In Free mode a graph that is not plotting gets ExitOptions on every such event,
                // before the span check.
                if (!TimeGraphVM.GraphTemporals.IsPlotting)
                    TimeGraphVM.ExitOptions ();

                if (TimeGraphVM.TimeSpan.TotalMinutes > 10) {
                    // The nag is only queued, so it runs after the span below has already been cut
                    // to 10 minutes.
                    BeginInvokeOnMainThread (ShowHistoryAnalysisNag);
                    TimeGraphVM.TimeSpan = TimeSpan.FromMinutes (10);
                }
            } else if (DatabaseResolver.CurrentLicense.EffectiveMode == LicenseStatusMode.Standard) {
                if (TimeGraphVM.TimeSpan.TotalHours > 48) {
                    TimeGraphVM.TimeSpan = TimeSpan.FromHours (48);
                }
            } else if (DatabaseResolver.CurrentLicense.EffectiveMode == LicenseStatusMode.Professional) {
                if (TimeGraphVM.TimeSpan.TotalDays > 7) {
                    TimeGraphVM.TimeSpan = TimeSpan.FromDays (7);
                }
            }

            // Views are queued for redraw after any capping, so they see the final span; the quick
            // live scroll update is queued after that.
            BeginInvokeOnMainThread (InvalidateAllViews);
            UpdateQuickLiveScrollLater ();
        }

        private void CreateContextMenu ()
        {
            contextMenu = new SymbolStream ();

            contextMenu.Menu.PopulateDataGrid += BuildDomain;
            contextMenu.HideGraph.Activated += OnHideGraph;
            contextMenu.ResetFocus.Activated += OnResetFocus;
            contextMenu.CreateComment.Activated += OnCreateComment;
            contextMenu.EditComment.Activated += OnEditComment;
            contextMenu.DeleteComment.Activated += OnDeleteComment;
            contextMenu.ShowTraceWindow.Activated += OnShowTraceWindow;

            // The root view shows this menu, so this method must run after ReplaceRegistry has
            // been assigned in LoadView.
            ReplaceRegistry.Menu = contextMenu.Menu;
        }

        private void OnDeleteComment (object sender, EventArgs e)
        {
            EnsureHistoryEditor ();

            // Sends the session id, the selected comment and the Delete action to kj; no
            // confirmation dialog comes first.
            kj.Invoke (TimeGraphVM.SessionId, selectedComment, CommentAction.Delete);
        }

        /// <summary>
        /// Each comment handler calls this just before using kj and after any dialog has closed, so
        /// an unset kj shows up only once the user has confirmed their input.
        /// </summary>
        private void EnsureHistoryEditor ()
        {
            // The history editor must be set by whatever opens this view.
            if (kj == null)
                throw new Exception (ContextTree.ReplaceRegistry(2481));
        }

        private void OnShowTraceWindow (object sender, EventArgs e)
        {
            var sessionId = TimeGraphVM.SessionId;

            // Passes the current session id, with fixed null and true arguments, to
            // DatabaseResolver.ReplaceRegistry.
            DatabaseResolver.ReplaceRegistry (sessionId, null, true);
        }

        private async void OnEditComment (object sender, EventArgs e)
        {
            try {
                // The dialog works in local time and the stored comment in UTC, so the date is
                // converted both ways. Cancelling throws OperationCanceledException, which is
                // caught below before the comment is touched, so it stays unchanged.
                var tuple = await ShowCommentDialog (selectedComment.Date.ToLocalTime (), selectedComment.Contents);

                selectedComment.Date = tuple.Item1.ToUniversalTime ();
                selectedComment.Contents = tuple.Item2;

                EnsureHistoryEditor ();

                kj.Invoke (TimeGraphVM.SessionId, selectedComment, CommentAction.Update);
            } catch (OperationCanceledException) {}
        }

        private async void OnCreateComment (object sender, EventArgs e)
        {
            try {
                var date = ReplaceRegistry.LastRightClickDate;
                // Drops the sub-second part so the dialog shows whole seconds: 12.3456789 seconds
                // leaves a remainder of 3,456,789 ticks, and subtracting it gives exactly 12
                // seconds.
                date = date.AddTicks (-(date.Ticks % TimeSpan.TicksPerSecond));

                var tuple = await ShowCommentDialog (date.ToLocalTime (), string.Empty);
                var utcDate = tuple.Item1.ToUniversalTime ();
                var text = tuple.Item2;

                // The new comment is built from the UTC date and the text and sent with Create; a
                // cancelled dialog skips all of this.
                var comment = new EditorHelper (utcDate, text);

                EnsureHistoryEditor ();

                kj.Invoke (TimeGraphVM.SessionId, comment, CommentAction.Create);
            } catch (OperationCanceledException) {}
        }

        /// <summary>
        /// Builds a 400x60 accessory view with two labels and two text fields, runs the dialog in a
        /// loop and returns the parsed date and the text. It throws OperationCanceledException when
        /// the dialog returns false. It loops without closing while the date can't be parsed or the
        /// text is blank.
        /// </summary>
        private async Task<Tuple<DateTime, string>> ShowCommentDialog (DateTime date, string text = null)
        {
            var vp = new DatabaseStack (new CGRect (0, 0, 400, 60));

            string cta = ContextTree.ReplaceRegistry(91852);
            var dateLabel = new ToolboxEventArgs (cta);
            vp.AddSubview (dateLabel);

            string textContentsTitle = ContextTree.ReplaceRegistry(91875);
            var textContentsLabel = new ToolboxEventArgs (textContentsTitle);
            vp.AddSubview (textContentsLabel);

            var dateStr = new AppKit.NSTextField { StringValue = date.ToString () };
            vp.AddSubview (dateStr);

            var textControl = new AppKit.NSTextField ();
            textControl.StringValue = text ?? string.Empty;
            vp.AddSubview (textControl);

            // Right-aligns the date label with the text label: its x is 11 plus the difference of
            // their fitting widths, so at those widths both labels end at the same x. The text
            // label sits 14 points below it.
            dateLabel.SetFrameOrigin (new CGPoint (11 + textContentsLabel.FittingSize.Width - dateLabel.FittingSize.Width, 6));
            textContentsLabel.SetFrameOrigin (new CGPoint (11, dateLabel.Frame.Bottom + 14));

            // The field starts 5 points right of its label, and a width of 400 minus Right minus
            // 20 puts its right edge at 385, a 15-point margin. The text field copies this width
            // and height.
            dateStr.Frame = new CGRect (dateLabel.Frame.Right + 5, dateLabel.Frame.Y - 2, vp.Frame.Width - dateLabel.Frame.Right - 20, 22);
            textControl.Frame = new CGRect (textContentsLabel.Frame.Right + 5, textContentsLabel.Frame.Y - 2, dateStr.Frame.Width, dateStr.Frame.Height);

            var dialog = new TemplateDictionary<bool> (ReplaceRegistry.Window, vp, ContextTree.ReplaceRegistry(91902));

            // Each time the dialog raises TextAreaUpdated, focus goes to the contents field.
            dialog.TextAreaUpdated += () => textControl.BecomeFirstResponder ();

            DateTime? editedDateTime = null;
            string contents = string.Empty;

            var textDelegate = new ReferenceSettings ();
            textControl.Delegate = textDelegate;
            textDelegate.JoinNode += () => dialog.ReplaceRegistry (true);
            textDelegate.ReplaceRegistry += () => dialog.ReplaceRegistry (false);

            // Keep asking until the user has parsable input.
            while ((dialog.CancelTokenSource == null || !dialog.CancelTokenSource.IsCancellationRequested)) {
                // Shows the dialog and awaits its answer. False ends the dialog and throws
                // OperationCanceledException, which both callers catch.
                if (!await dialog.ReplaceRegistry (ContextTree.ReplaceRegistry(3538), false, new ConfigEditor<bool> (ContextTree.ReplaceRegistry(13309), true))) {
                    dialog.ExitOptions ();

                    throw new OperationCanceledException ();
                }

                // Chronic's Parser reads free-form date text and returns null when it recognizes
                // nothing; otherwise the start of the parsed span becomes the date. On failure the
                // message is shown against the date field, and continue runs the dialog again with
                // the user's input still in place.
                var span = new Parser ().Parse (dateStr.StringValue);
                editedDateTime = span == null ? (DateTime?)null : span.Start;

                if (!editedDateTime.HasValue) {
                    ToolbarToken.ReplaceRegistry (ContextTree.ReplaceRegistry(91917), dateStr);
                    continue;
                }

                contents = textControl.StringValue;

                // Blank or whitespace-only contents are rejected the same way, shown against the
                // text field.
                if (string.IsNullOrWhiteSpace (contents)) {
                    ToolbarToken.ReplaceRegistry (ContextTree.ReplaceRegistry(91942), textControl);
                    continue;
                }

                // ExitOptions runs only here and on cancel, so invalid input keeps the same dialog
                // open for another pass.
                dialog.ExitOptions ();
                break;
            }

            return Tuple.Create (editedDateTime.Value, contents);
        }

        /// <summary>
        /// Sets a new span while keeping the last right-clicked date at the same fraction of the
        /// width. With a width of 800 and the click at x 600, percentOffsetFromEnd is 0.25. With a
        /// 60-minute span, clickDate is UtcEnd minus 15 minutes. For a 20-minute maxDuration,
        /// maximum is clickDate plus 5 minutes, so the date stays a quarter of the width from the
        /// right edge.
        /// </summary>
        private void ChangeDuration (TimeSpan maxDuration)
        {
            var clickPosition = ReplaceRegistry.ReplaceRegistry (ReplaceRegistry.LastRightClickDate);
            var percentOffsetFromEnd = 1 - clickPosition / ReplaceRegistry.esi ().Width;

            DateTime clickDate = TimeGraphVM.UtcEnd - TimeSpan.FromMilliseconds ((double)percentOffsetFromEnd * TimeGraphVM.TimeSpan.TotalMilliseconds);
            DateTime maximum = clickDate + TimeSpan.FromMilliseconds (maxDuration.TotalMilliseconds * (double)percentOffsetFromEnd);

            maximum = TimeGraphVM.ReplaceRegistry (maximum);

            TimeGraphVM.TimeSpan = maxDuration;

            // UtcEnd moves only when not plotting; while plotting, only the span changes.
            if (!TimeGraphVM.GraphTemporals.IsPlotting)
                TimeGraphVM.UtcEnd = maximum;
        }

        private void OnResetFocus (object sender, EventArgs e)
        {
            TimeGraphVM.JoinNode ();
        }

        private void OnHideGraph (object sender, EventArgs e)
        {
            TimeGraphVM.HideBookmark ();
        }

        private void OnQuickLiveScrollDoubleClick ()
        {
            TimeGraphVM.JoinNode ();
        }

        /// <summary>
        /// When ProcessEventArgs.ReplaceRegistry accepts the current license mode, the date is
        /// ignored: RegisterBuilder runs, the precision is set to optionsInitialized and the method
        /// returns before BuildDomain.
        /// </summary>
        private void OnDateSelected (DateTime dt)
        {
            if (ProcessEventArgs.ReplaceRegistry(DatabaseResolver.CurrentLicense.EffectiveMode)) {
                DatabaseResolver.erc().RegisterBuilder ();

                var temporalPrecision = QueueSerializer.StreamEditor.optionsInitialized;
                TimeGraphVM.GraphTemporals.TemporalPrecision = temporalPrecision;
                return;
            }

            TimeGraphVM.BuildDomain (dt);
        }

        /// <summary>
        /// Uses the same license gate as OnDateSelected; only when the gate does not apply is the
        /// navigator view called with true.
        /// </summary>
        private void OnNavigatorRequested()
        {
            if (ProcessEventArgs.ReplaceRegistry(DatabaseResolver.CurrentLicense.EffectiveMode)) {
                DatabaseResolver.erc().RegisterBuilder ();

                var temporalPrecision = QueueSerializer.StreamEditor.optionsInitialized;
                TimeGraphVM.GraphTemporals.TemporalPrecision = temporalPrecision;
                return;
            }

			ReplaceRegistry.NavigatorView.ReplaceRegistry(true);
        }

        private void OnNavigatorRefresh ()
        {
			ReplaceRegistry.NavigatorView.ReplaceRegistry(true);
        }

        private void OnRightClickDateChanged (DateTime dt)
        {
            // The context menu receives the right-click date converted to local time, matching the
            // comment dialog's local display.
            contextMenu.ReplaceRegistry (dt.ToLocalTime ());
        }

        private void OnDisplaySettingsChanged(DisplaySettings e)
        {
            // Only marks the root view for layout, queued to the main thread; no layer is passed
            // to Node.ReplaceRegistry here.
            BeginInvokeOnMainThread (RequestLayout);
        }

        private void OnGraphTemporalsStatusChanged()
        {
            // Updates FocusView and LabelsView on the main thread, which then queues the quick
            // live scroll update again.
            BeginInvokeOnMainThread (InvalidateFocusAndLabels);
        }

        private void OnTimeGraphChanged(float offset)
        {
            BeginInvokeOnMainThread (UpdateLabelsWidth);
        }

        private void OnTimeGraphChanged(int lastIndexPainted)
        {
            BeginInvokeOnMainThread (InvalidateLatencies);
        }

        private void OnTimeGraphChanged(int lastIndex, IHost tpingResult)
        {
            BeginInvokeOnMainThread (InvalidateLabels);
        }

        private void OnStopped()
        {
            BeginInvokeOnMainThread (InvalidateTickMarks);
        }

        private void OnTimeGraphChanged(bool sessionLoaded)
        {
            BeginInvokeOnMainThread (() => {
            });
        }
        #endregion
        #region Helper Methods

        /// <summary>
        /// Runs on the main thread via UpdateQuickLiveScrollLater. While plotting, the scroll view
        /// gets true only when the precision equals containerCount; when not plotting it always
        /// gets true.
        /// </summary>
        private void UpdateQuickLiveScroll ()
        {
            var scrollview = ReplaceRegistry.QuickLiveScrollView;

            if (TimeGraphVM.GraphTemporals.IsPlotting)
                scrollview.ReplaceRegistry (TimeGraphVM.GraphTemporals.TemporalPrecision == QueueSerializer.StreamEditor.containerCount);
            else
                scrollview.ReplaceRegistry (true);
        }

        private void ShowHistoryAnalysisNag ()
        {
            // Anchors the popover at the centre of the root view: a zero-size rect at the bounds'
            // midpoint is converted to screen coordinates and its location is taken.
            CGPoint location = ReplaceRegistry.Window.ConvertRectToScreen (new CGRect (ReplaceRegistry.Bounds.GetMidX (), ReplaceRegistry.Bounds.GetMidY (), 0, 0)).Location;
            var popoverPresenter = ToolbarToken.ReplaceRegistry (Strings.TimeGraphHistoryAnalysisNag, location);
        }

        /// <summary>
        /// Covers every layer except HighlightedView and QuickLiveScrollView, which are handled by
        /// their own calls elsewhere.
        /// </summary>
        private void InvalidateAllViews ()
        {
			Node.ReplaceRegistry (this.ReplaceRegistry.BackgroundView);
			Node.ReplaceRegistry (this.ReplaceRegistry.TickMarksView);
			Node.ReplaceRegistry (this.ReplaceRegistry.JitterView);
			Node.ReplaceRegistry (this.ReplaceRegistry.LatenciesView);
			Node.ReplaceRegistry (this.ReplaceRegistry.FocusView);
			Node.ReplaceRegistry (this.ReplaceRegistry.LabelsView);
			Node.ReplaceRegistry (this.ReplaceRegistry.NavigatorView);
        }

		private void RequestLayout() {
		    this.ReplaceRegistry.NeedsLayout = true;
		}

		private void InvalidateFocusAndLabels()
        {
            Node.ReplaceRegistry ((AppKit.NSView)this.ReplaceRegistry.FocusView);
            Node.ReplaceRegistry ((AppKit.NSView)this.ReplaceRegistry.LabelsView);

            this.UpdateQuickLiveScrollLater ();
        }

        private void UpdateLabelsWidth ()
        {
            // Measures the value from LabelsView.ReplaceRegistry(), rounded to 2 decimals, adds 3
            // points, keeps at least 20 and rounds up. A 31.2-point string gives 35, and a
            // 14-point one gives 20.
            double maxWidthNeeded = Math.Ceiling (Math.Max ((double)(ReplaceRegistry.LabelsView.addressHandle.ReplaceRegistry (Math.Round ((double)ReplaceRegistry.LabelsView.ReplaceRegistry (), 2).ToString ()).Width + 3), 20));
            
            // idHeader only ever grows here, and layout is requested only when it changes;
            // BackgroundView and LabelsView are passed on either way.
            if (maxWidthNeeded > this.ReplaceRegistry.lo.idHeader) {
                this.ReplaceRegistry.lo.idHeader = maxWidthNeeded;
                this.ReplaceRegistry.NeedsLayout = true;
            }

            Node.ReplaceRegistry (this.ReplaceRegistry.BackgroundView);
            Node.ReplaceRegistry (this.ReplaceRegistry.LabelsView);
        }

        private void InvalidateLatencies()
        {
            Node.ReplaceRegistry (this.ReplaceRegistry.LatenciesView);
            Node.ReplaceRegistry (this.ReplaceRegistry.JitterView);
        }

        private void InvalidateLabels()
        {
            Node.ReplaceRegistry (this.ReplaceRegistry.LabelsView);
        }

        private void InvalidateTickMarks()
        {
            Node.ReplaceRegistry (this.ReplaceRegistry.TickMarksView);
        }
        #endregion

        #region Nested Types

        private sealed class DurationMenuItem : MemoryInvoker
        {
            public DurationMenuItem (string title) : base (title)
            {
            }
        }

        #endregion
    }
}
