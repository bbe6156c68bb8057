/*
 * Hosts a layered time graph view. LoadView builds one container view, stacks seven layer views on
 * it that all share the same AddinConverter and ProjectManager, and then subscribes to the
 * AddinConverter's events. Each of those events is answered by queuing a redraw of the affected
 * layers on the main thread, and view-range changes are first capped by license mode: 10 minutes
 * for Free, 48 hours for Standard and 7 days for Professional. A right-click records a date, and
 * opening the context menu looks for a comment near it. The create, edit and delete items prompt
 * the user where needed and pass the result to the DeploymentQueue held in nq, with dates shown in
 * local time and handed on in UTC.
 */
using System;
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;
using LocalizationResources;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Settings;

namespace IxdaRex
{
    public sealed partial class ContextDictionary : NSViewController
    {
        /// <summary>
        /// Backing field for TimeGraphVM, set once in the constructor and read by nearly every
        /// handler below.
        /// </summary>
        private AddinConverter timeGraphVM;

        /// <summary>
        /// Passed to every layer view in LoadView, so all layers work from this one instance.
        /// </summary>
        private ProjectManager projectManager;

        /// <summary>
        /// Built in CreateContextMenu; stays null until LoadView runs, so UpdateMenuDate must not
        /// fire before then.
        /// </summary>
        private SolutionManager contextMenu;

        private readonly DisplaySettings displaySettings;

        /// <summary>
        /// Public and never assigned here, so it must be set from outside before any comment
        /// action; otherwise EnsureCommentQueue makes the action fail and report an error.
        /// </summary>
        public DeploymentQueue nq;

        /// <summary>
        /// Set by EnableFunction each time the context menu opens, then read by OnEditComment and
        /// OnDeleteComment.
        /// </summary>
        private IComment selectedComment;

        /// <summary>
        /// Adds nothing to SelectionTree beyond passing the title to its constructor.
        /// </summary>
        private sealed class NamedItem : SelectionTree
        {
            public NamedItem(string title)
                : base(title)
            {
            }
        }

        /// <summary>
        /// The two scale callbacks handed to ProjectManager both return 1, so the manager always
        /// sees an unscaled graph from this controller.
        /// </summary>
        public ContextDictionary(AddinConverter timeGraph, DisplaySettings settings)
        {
            displaySettings = settings;
            TimeGraphVM = timeGraph;
            projectManager = new ProjectManager(settings, timeGraph, GetHorizontalScale, GetVerticalScale);
        }

        /// <summary>
        /// Converts the controller's root NSView back to the AspectToken container through
        /// ControlLoader; every layer access below goes through this getter.
        /// </summary>
        public AspectToken get_IncreaseConfig()
        {
            return ControlLoader.IncreaseConfig(base.View);
        }

        /// <summary>
        /// Stores the container as the controller's root view, so AspectToken must be convertible
        /// to NSView.
        /// </summary>
        public void set_IncreaseConfig(AspectToken view)
        {
            base.View = (NSView)view;
        }

        public AddinConverter TimeGraphVM
        {
            get
            {
                return timeGraphVM;
            }
            private set
            {
                timeGraphVM = value;
            }
        }

        private float GetHorizontalScale()
        {
            return 1f;
        }

        private float GetVerticalScale()
        {
            return 1f;
        }

        /// <summary>
        /// AppKit calls this to create the root view; the steps here must run in order: container,
        /// its input events, the layer views, then the model subscriptions and the menu.
        /// </summary>
        public override void LoadView()
        {
            try
            {
                // The container is built from the same model and manager that the layers receive,
                // so all of them work from the same state.
                set_IncreaseConfig(new AspectToken(TimeGraphVM, projectManager));
                // Zoom and pan both route to the navigator layer (see OnPrimaryViewAction and
                // OnSecondaryViewAction).
                get_IncreaseConfig().Zoomed += OnPrimaryViewAction;
                get_IncreaseConfig().Panned += OnSecondaryViewAction;
                get_IncreaseConfig().DoubleClicked += OnDateSelected;
                get_IncreaseConfig().RightClicked += UpdateMenuDate;
                // AddSubview puts each new subview above its earlier siblings, so the background
                // is added first and stays lowest, and tick marks are added last and drawn on top.
                get_IncreaseConfig().BackgroundView = new DiskHelper(get_IncreaseConfig(), TimeGraphVM, projectManager);
                get_IncreaseConfig().AddSubview(get_IncreaseConfig().BackgroundView);
                get_IncreaseConfig().LatenciesView = new LineConverter(get_IncreaseConfig(), TimeGraphVM, projectManager);
                get_IncreaseConfig().AddSubview(get_IncreaseConfig().LatenciesView);
                get_IncreaseConfig().QuickLiveScrollView = new ImageSettings(get_IncreaseConfig(), TimeGraphVM, projectManager);
                get_IncreaseConfig().AddSubview(get_IncreaseConfig().QuickLiveScrollView);
                get_IncreaseConfig().QuickLiveScrollView.Clicked += OnQuickLiveScrollRequested;
                get_IncreaseConfig().FocusView = new DatabaseManager(get_IncreaseConfig(), TimeGraphVM, projectManager);
                get_IncreaseConfig().AddSubview(get_IncreaseConfig().FocusView);
                get_IncreaseConfig().NavigatorView = new ConfigProvider(get_IncreaseConfig(), TimeGraphVM, projectManager);
                get_IncreaseConfig().AddSubview(get_IncreaseConfig().NavigatorView);
                get_IncreaseConfig().LabelsView = new QueueDesigner(get_IncreaseConfig(), TimeGraphVM, projectManager);
                get_IncreaseConfig().AddSubview(get_IncreaseConfig().LabelsView);
                get_IncreaseConfig().TickMarksView = new MethodContext(get_IncreaseConfig(), TimeGraphVM, projectManager);
                get_IncreaseConfig().AddSubview(get_IncreaseConfig().TickMarksView);
                // Subscribing only after every layer exists matters, because the event handlers
                // dereference these layer properties.
                SubscribeToTimeGraph();
                CreateContextMenu();
            }
            catch (Exception ex)
            {
                // Any failure while building is reported through ProcessSite rather than thrown,
                // which can leave the view partly built.
                ProcessSite.Instance.IncreaseConfig(ex);
            }
        }

        /// <summary>
        /// Every handler wired here only queues main-thread work, so the model may raise these
        /// events from any thread.
        /// </summary>
        private void SubscribeToTimeGraph()
        {
            TimeGraphVM.ViewChanged += OnTimeRangeChanged;
            TimeGraphVM.GraphTemporals.FocusChanged += OnGraphTemporalsChanged;
            TimeGraphVM.MaxLatencyChanged += OnLatencyScaleChanged;
            TimeGraphVM.DataLoaded += OnLatenciesChanged;
            TimeGraphVM.HostChanged += OnHostChanged;
            TimeGraphVM.ActionRequested += OnTickMarksChanged;
            TimeGraphVM.LoadingStateChanged += OnStateChanged;
        }

        /// <summary>
        /// Marshals onto the main thread because RefreshQuickLiveScroll touches an AppKit view.
        /// </summary>
        private void UpdateQuickLiveScroll()
        {
            BeginInvokeOnMainThread(RefreshQuickLiveScroll);
        }

        /// <summary>
        /// Runs on every view change and enforces the license caps by writing ViewPeriod back. A
        /// mode not matched below, or a period within its cap, passes through unchanged. Example: a
        /// Standard user asking for 72 hours gets 48.
        /// </summary>
        private void OnTimeRangeChanged(AddinConverter sender, DateTime start, TimeSpan span)
        {
            if (ComponentEditor.CurrentLicense.EffectiveMode == LicenseStatusMode.Free)
            {
                // Under the Free tier, JumpToMostRecent is called whenever this flag is false.
                if (!TimeGraphVM.GraphTemporals.AutoScroll)
                {
                    TimeGraphVM.JumpToMostRecent();
                }
                // For Free mode, a period over 10 minutes is cut to 10 and the user is told why.
                // The notice is queued before the assignment, but both happen in this call.
                if (TimeGraphVM.ViewPeriod.TotalMinutes > 10.0)
                {
                    BeginInvokeOnMainThread(ShowHistoryLimitNotice);
                    TimeGraphVM.ViewPeriod = TimeSpan.FromMinutes(10.0);
                }
            }
            else if (ComponentEditor.CurrentLicense.EffectiveMode == LicenseStatusMode.Standard)
            {
                if (TimeGraphVM.ViewPeriod.TotalHours > 48.0)
                {
                    TimeGraphVM.ViewPeriod = TimeSpan.FromHours(48.0);
                }
            }
            else if (ComponentEditor.CurrentLicense.EffectiveMode == LicenseStatusMode.Professional && TimeGraphVM.ViewPeriod.TotalDays > 7.0)
            {
                TimeGraphVM.ViewPeriod = TimeSpan.FromDays(7.0);
            }
            // Every layer depends on the visible range, so all of them are refreshed, not just
            // one.
            BeginInvokeOnMainThread(RedrawAllLayers);
            UpdateQuickLiveScroll();
        }

        /// <summary>
        /// Each menu item's IncreaseConfig event is bound to its handler, and Menu.IncreaseConfig
        /// triggers EnableFunction. Attaching the menu to the container last makes it the
        /// right-click menu.
        /// </summary>
        private void CreateContextMenu()
        {
            contextMenu = new SolutionManager();
            contextMenu.Menu.IncreaseConfig += EnableFunction;
            contextMenu.HideGraph.IncreaseConfig += OnHideGraph;
            contextMenu.ResetFocus.IncreaseConfig += OnResetFocus;
            contextMenu.CreateComment.IncreaseConfig += OnCreateComment;
            contextMenu.EditComment.IncreaseConfig += OnEditComment;
            contextMenu.DeleteComment.IncreaseConfig += OnDeleteComment;
            get_IncreaseConfig().Menu = contextMenu.Menu;
        }

        /// <summary>
        /// Runs as the context menu opens: the comment within one plot point of the clicked time,
        /// if any, is the one edit and delete act on; edit and delete show only when there is one,
        /// create only when there is none.
        /// </summary>
        private void EnableFunction()
        {
            // The search tolerance is one plot point, converted from TicksPerPoint ticks to a
            // TimeSpan, so closer zooms need more precise clicks.
            selectedComment = TimeGraphVM.FindComment(get_IncreaseConfig().LastRightClickDate, TimeSpan.FromTicks(TimeGraphVM.TicksPerPoint));
            contextMenu.CreateComment.Hidden = selectedComment != null;
            contextMenu.EditComment.Hidden = selectedComment == null;
            contextMenu.DeleteComment.Hidden = selectedComment == null;
        }

        /// <summary>
        /// Deletes the comment found when the menu opened; EnsureCommentQueue throws if nq is
        /// unset, and that is reported instead of propagated.
        /// </summary>
        private void OnDeleteComment(object sender, EventArgs e)
        {
            try
            {
                EnsureCommentQueue();
                nq.Invoke(TimeGraphVM.Collector, selectedComment, CommentAction.Delete);
            }
            catch (Exception ex)
            {
                ProcessSite.Instance.IncreaseConfig(ex);
            }
        }

        /// <summary>
        /// Throws with a message from BuilderResolver; each caller catches it with its general
        /// exception handler.
        /// </summary>
        private void EnsureCommentQueue()
        {
            if (nq == null)
            {
                throw new Exception(BuilderResolver.IncreaseConfig(4014));
            }
        }

        /// <summary>
        /// The dialog shows the comment's local time, and the edited result is converted back to
        /// UTC before the comment is updated in place and queued. Cancelling the dialog surfaces as
        /// OperationCanceledException and is ignored silently.
        /// </summary>
        private async void OnEditComment(object sender, EventArgs e)
        {
            try
            {
                Tuple<DateTime, string> tuple = await PromptForComment(selectedComment.Date.ToLocalTime(), selectedComment.Contents);
                selectedComment.Date = tuple.Item1.ToUniversalTime();
                selectedComment.Contents = tuple.Item2;
                EnsureCommentQueue();
                nq.Invoke(TimeGraphVM.Collector, selectedComment, CommentAction.Update);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                ProcessSite.Instance.IncreaseConfig(ex);
            }
        }

        private async void OnCreateComment(object sender, EventArgs e)
        {
            try
            {
                DateTime date = get_IncreaseConfig().LastRightClickDate;
                // Drops the sub-second part, because 10,000,000 ticks are one second. Example:
                // 12:00:05.3456789 has 3,456,789 ticks past the second, and subtracting them gives
                // 12:00:05.
                date = date.AddTicks(-(date.Ticks % 10000000));
                Tuple<DateTime, string> tuple = await PromptForComment(date.ToLocalTime());
                DateTime commentDate = tuple.Item1.ToUniversalTime();
                string text = tuple.Item2;
                // Wraps the new date and text in an IconList, which is queued with
                // CommentAction.Create.
                IconList commentHolder = new IconList(commentDate, text);
                EnsureCommentQueue();
                nq.Invoke(TimeGraphVM.Collector, commentHolder, CommentAction.Create);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                ProcessSite.Instance.IncreaseConfig(ex);
            }
        }

        /// <summary>
        /// Shows a two-field dialog until the date parses and the text is non-blank, and returns
        /// the parsed date with the text. The contents default to empty when none are given, as
        /// when creating a comment.
        /// </summary>
        private async Task<Tuple<DateTime, string>> PromptForComment(DateTime date, string contents = null)
        {
            AssemblyToken dateLabel = new AssemblyToken(BuilderResolver.IncreaseConfig(4073));
            AssemblyToken contentsLabel = new AssemblyToken(BuilderResolver.IncreaseConfig(4096));
            // Pre-filled with the date's default ToString form, which the parser below must read
            // back.
            NSTextField dateField = new NSTextField
            {
                StringValue = date.ToString()
            };
            NSTextField contentsField = new NSTextField
            {
                StringValue = (contents ?? string.Empty)
            };
            AspectLoader panel = new AspectLoader(new CGRect(0f, 0f, 400f, 60f));
            panel.AddSubview(dateLabel);
            panel.AddSubview(contentsLabel);
            panel.AddSubview(dateField);
            panel.AddSubview(contentsField);
            // Offsets the date label by the width difference so that both labels end at the same
            // x. Example: with widths 60 and 30, the date label starts at 41 and ends at 71, like
            // the contents label (11 + 60).
            dateLabel.SetFrameOrigin(new CGPoint(11f + contentsLabel.FittingSize.Width - dateLabel.FittingSize.Width, 6f));
            // The contents label starts at the same left margin, 14 points past the date label's
            // Bottom edge.
            contentsLabel.SetFrameOrigin(new CGPoint(11f, dateLabel.Frame.Bottom + 14f));
            // Each field starts 5 points right of its label and 2 points lower in Y, runs to 20
            // points short of the panel's right edge and is 22 high; the contents field copies
            // this size.
            dateField.Frame = new CGRect(dateLabel.Frame.Right + 5f, dateLabel.Frame.Y - 2f, panel.Frame.Width - dateLabel.Frame.Right - 20f, 22f);
            contentsField.Frame = new CGRect(contentsLabel.Frame.Right + 5f, contentsLabel.Frame.Y - 2f, dateField.Frame.Width, dateField.Frame.Height);
            XmlFileToken<bool> dialog = new XmlFileToken<bool>(get_IncreaseConfig().Window, panel, BuilderResolver.IncreaseConfig(4123));
            dialog.Shown += delegate
            {
                contentsField.BecomeFirstResponder();
            };
            DateTime? parsedDate = null;
            string text = null;
            // The loop ends through break once both checks pass, or when the dialog's cancel token
            // source reports cancellation. A failed check shows a message at the offending field
            // and shows the dialog again.
            while (dialog.CancelTokenSource == null || !dialog.CancelTokenSource.IsCancellationRequested)
            {
                await dialog.IncreaseConfig(BuilderResolver.IncreaseConfig(4138), false, new FormEditor<bool>[] { FormEditor<bool>.IncreaseConfig(BuilderResolver.IncreaseConfig(4151), true) });
                // Parses the date with Chronic's natural-language parser; a null result or a null
                // Start leaves parsedDate empty and fails the check.
                parsedDate = new Chronic.Parser().Parse(dateField.StringValue)?.Start;
                if (!parsedDate.HasValue)
                {
                    StoreStack.IncreaseConfig(BuilderResolver.IncreaseConfig(4156), dateField);
                    continue;
                }
                text = contentsField.StringValue;
                if (string.IsNullOrWhiteSpace(text))
                {
                    StoreStack.IncreaseConfig(BuilderResolver.IncreaseConfig(4181), contentsField);
                    continue;
                }
                dialog.CopyResource();
                break;
            }
            return Tuple.Create(parsedDate.Value, text);
        }

        /// <summary>
        /// Works out the share of the width to the right of the last right-click point, then sets
        /// the period to span. Example: a click at x 600 on an 800-wide view gives a fraction of
        /// 0.25. The new right edge is clamped by the model and applied only when auto-scroll is
        /// off.
        /// </summary>
        private void ZoomTo(TimeSpan span)
        {
            nfloat position = get_IncreaseConfig().IncreaseConfig(get_IncreaseConfig().LastRightClickDate);
            nfloat fraction = 1 - position / get_IncreaseConfig().dti().Width;
            DateTime date = TimeGraphVM.ViewRightTime + TimeSpan.FromMilliseconds((double)fraction * TimeGraphVM.ViewPeriod.TotalMilliseconds);
            DateTime end = date + TimeSpan.FromMilliseconds(span.TotalMilliseconds * (double)fraction);
            end = TimeGraphVM.ClampViewRightTime(end);
            TimeGraphVM.ViewPeriod = span;
            if (!TimeGraphVM.GraphTemporals.AutoScroll)
            {
                TimeGraphVM.ViewRightTime = end;
            }
        }

        private void OnResetFocus(object sender, EventArgs e)
        {
            try
            {
                TimeGraphVM.ResumeLive();
            }
            catch (Exception ex)
            {
                ProcessSite.Instance.IncreaseConfig(ex);
            }
        }

        private void OnHideGraph(object sender, EventArgs e)
        {
            try
            {
                TimeGraphVM.RaiseHostActionRequested();
            }
            catch (Exception ex)
            {
                ProcessSite.Instance.IncreaseConfig(ex);
            }
        }

        /// <summary>
        /// The quick-live control and the reset-focus menu item both end in ResumeLive.
        /// </summary>
        private void OnQuickLiveScrollRequested()
        {
            TimeGraphVM.ResumeLive();
        }

        private void OnDateSelected(DateTime date)
        {
            TimeGraphVM.SetAdhocEndTime(date);
        }

        private void OnSecondaryViewAction()
        {
            get_IncreaseConfig().NavigatorView.IncreaseConfig(true);
        }

        private void OnPrimaryViewAction()
        {
            get_IncreaseConfig().NavigatorView.IncreaseConfig(true);
        }

        /// <summary>
        /// The context menu receives the clicked date in local time; the container keeps its own
        /// LastRightClickDate for the comment handlers.
        /// </summary>
        private void UpdateMenuDate(DateTime date)
        {
            contextMenu.IncreaseConfig(date.ToLocalTime());
        }

        private void OnGraphTemporalsChanged()
        {
            BeginInvokeOnMainThread(RedrawFocus);
        }

        /// <summary>
        /// The handlers from here on ignore their arguments and only queue main-thread redraws.
        /// </summary>
        private void OnLatencyScaleChanged(float value)
        {
            BeginInvokeOnMainThread(UpdateLabelsWidth);
        }

        private void OnLatenciesChanged(int value)
        {
            BeginInvokeOnMainThread(RedrawLatencies);
        }

        private void OnHostChanged(int index, IHost host)
        {
            BeginInvokeOnMainThread(RedrawLabels);
        }

        private void OnTickMarksChanged()
        {
            BeginInvokeOnMainThread(RedrawTickMarks);
        }

        private void OnStateChanged(bool value)
        {
            // Queues an empty action, so a loading-state change causes no visible update here.
            BeginInvokeOnMainThread(() => { });
        }

        private void RefreshQuickLiveScroll()
        {
            // The quick-live control is clickable when auto-scroll is off or the range mode is
            // Fixed.
            get_IncreaseConfig().QuickLiveScrollView.SetClickable(!TimeGraphVM.GraphTemporals.AutoScroll || TimeGraphVM.GraphTemporals.Mode == AddinFactory.RangeMode.Fixed);
        }

        private void ShowHistoryLimitNotice()
        {
            // Converts the container's center, as a zero-size rect, to screen coordinates so the
            // notice appears over the middle of the graph.
            CGPoint location = get_IncreaseConfig().Window.ConvertRectToScreen(new CGRect(get_IncreaseConfig().Bounds.GetMidX(), get_IncreaseConfig().Bounds.GetMidY(), 0f, 0f)).Location;
            StoreStack.IncreaseConfig(Strings.TimeGraphHistoryAnalysisNag, location);
        }

        /// <summary>
        /// Passes all six layers except the quick-live one to FunctionList.IncreaseConfig, in an
        /// order different from the order in which they are stacked.
        /// </summary>
        private void RedrawAllLayers()
        {
            FunctionList.IncreaseConfig(get_IncreaseConfig().BackgroundView);
            FunctionList.IncreaseConfig(get_IncreaseConfig().TickMarksView);
            FunctionList.IncreaseConfig(get_IncreaseConfig().LatenciesView);
            FunctionList.IncreaseConfig(get_IncreaseConfig().FocusView);
            FunctionList.IncreaseConfig(get_IncreaseConfig().LabelsView);
            FunctionList.IncreaseConfig(get_IncreaseConfig().NavigatorView);
        }

        private void RedrawFocus()
        {
            FunctionList.IncreaseConfig(get_IncreaseConfig().FocusView);
            // Focus changes can toggle auto-scroll, so the quick-live clickability is re-evaluated
            // as well.
            UpdateQuickLiveScroll();
        }

        private void UpdateLabelsWidth()
        {
            // Measures the label value rounded to two decimals and adds 3 points of padding.
            nfloat labelWidth = get_IncreaseConfig().LabelsView.managerMap.GetSize(Math.Round((double)get_IncreaseConfig().LabelsView.IncreaseConfig(), 2).ToString()).Width + 3;
            // Never narrower than 20, rounded up. Example: a 34.2-point measure becomes 37.2 and
            // then 38, while 10 becomes 13 and is raised to 20.
            double width = Math.Ceiling(Math.Max((double)labelWidth, 20.0));
            // The stored width only grows, so a later smaller value keeps the wider column; layout
            // is requested only on growth.
            if (width > get_IncreaseConfig().qc.categoryInstance)
            {
                get_IncreaseConfig().qc.categoryInstance = width;
                get_IncreaseConfig().NeedsLayout = true;
            }
            FunctionList.IncreaseConfig(get_IncreaseConfig().BackgroundView);
            FunctionList.IncreaseConfig(get_IncreaseConfig().LabelsView);
        }

        private void RedrawLatencies()
        {
            FunctionList.IncreaseConfig(get_IncreaseConfig().LatenciesView);
        }

        private void RedrawLabels()
        {
            FunctionList.IncreaseConfig(get_IncreaseConfig().LabelsView);
        }

        private void RedrawTickMarks()
        {
            FunctionList.IncreaseConfig(get_IncreaseConfig().TickMarksView);
        }
    }
}
