/*
 * Builds a target entry control. ProcessManager creates a NetworkSerializer text field with an
 * inset label and a DialogList cell, a PartitionHelper button, and a LineTable popover of
 * suggestions. Gaining focus schedules a timer that raises SuggestionsRequested and shows the
 * popover below the field. Ending editing schedules another timer that hides the popover unless
 * focus is still inside the field. Submitting the field, or selecting a popover row, raises
 * TargetChosen with the text, and a removed row is forwarded as SuggestionCommand. Callers pass
 * suggestions back through SetSuggestions, which resizes the popover to fit them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;
using AppKit;
using System.Net.NetworkInformation;
using ObjCRuntime;
using LocalizationResources;
using CoreGraphics;

namespace IxdaRex
{
	public sealed class ProcessManager : NSViewController
	{
		public static float managerMap;
		LineTable suggestionList;
		NetworkSerializer targetField;
		PartitionHelper suggestionButton;

		public ProcessManager ()
		{
		}

		public event Action<string> TargetChosen;
		public event Action<string> SuggestionCommand;
		public event Action SuggestionsRequested;

		/// <summary>
		/// suggestionList is only created in LoadView, so this must not be called before the view
		/// has loaded.
		/// </summary>
		public void SetSuggestions(IList<string> a)
		{
			suggestionList.SetSuggestions(a);
		}

		public string Target
		{
			get {
				return targetField.StringValue;
			}
			set {
				targetField.StringValue = value;
			}
		}

		public void SetEnabled (bool a)
		{
			targetField.Enabled = a;
			suggestionButton.Hidden = !a;
			suggestionButton.Enabled = a;

			// Enabling returns here and leaves the popover as it is. Disabling also hides the
			// button and closes any open popover.
			if (a) {
				return;
			}

			if (suggestionList.IsShown) {
				suggestionList.HidePopover ();
			}
		}

		public override void LoadView ()
		{
			try {
				//Create the Custom List Display
				suggestionList = new LineTable ();
				suggestionList.SuggestionSelected += OnSuggestionSelected;
				suggestionList.SuggestionCommand += OnSuggestionCommand;

				targetField = new NetworkSerializer ();
				targetField.FocusGained += OnTargetFocused;
				targetField.EditingEnded += OnTargetEditingEnded;
				targetField.StringValue = String.Empty;
				targetField.Submitted += OnTargetSubmitted;
				targetField.Label = new NSTextView () {
					Value = Strings.TargetLabel,
					TextColor = NSColor.DisabledControlText,
					Editable = false,
					Selectable = false,
					Alignment = NSTextAlignment.Right,
					BackgroundColor = NSColor.Clear,
				};
				// The label is a subview of the field itself. DialogList's 50-point text offset
				// keeps the typed text clear of it.
				targetField.AddSubview (targetField.Label);
				targetField.EntryCell = new DialogList { 
					Bezeled = true,
					BezelStyle = NSTextFieldBezelStyle.Rounded,
					Editable = true,
					StringValue = String.Empty,
					PlaceholderString = Strings.TargetPlaceholder
				};

				suggestionButton = new PartitionHelper {
					Title = String.Empty,
					BezelStyle = NSBezelStyle.RoundRect,
					Image = ComponentEditor.IncreaseConfig (BuilderResolver.IncreaseConfig (3823)),
				};
				suggestionButton.Activated += OnSuggestionButtonActivated;

				// Our main view for this controller
				View = new NSView { };
				View.AddSubview (targetField);
				View.AddSubview (suggestionButton);
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig (ex);
			}
		}

		void OnSuggestionCommand (string a)
		{
			SuggestionCommand (a);
		}

		public override void ViewDidLayout ()
		{
			try {
				// Layout the views
				targetField.Frame = View.Bounds;
				// The button is 20 points wide, inset 3 points from the right, top and bottom. For
				// example, bounds of 200 by 30 give a frame of (177, 3, 20, 24).
				suggestionButton.Frame = new CGRect (View.Bounds.Width - 20 - 3, 3, 20, View.Bounds.Height - 6);

				base.ViewDidLayout ();
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig (ex);
			}
		}

		void OnSuggestionButtonActivated(object a, EventArgs b)
		{
			try {
				ToggleSuggestions ();
				// The button never takes focus, so focus is handed back to the text field here.
				bool isFirstResposder = targetField.BecomeFirstResponder ();
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig (ex);
			}
		}

		void OnTargetSubmitted ()
		{
			// The popover is hidden before TargetChosen is raised with the field's current text.
			suggestionList.HidePopover ();
			TargetChosen (targetField.StringValue);
		}

		void OnSuggestionSelected (string a)
		{
			// Focus returns to the field first, then the chosen text replaces its contents before
			// TargetChosen is raised.
			bool isFirstResposder = this.View.Window.MakeFirstResponder (targetField);
			suggestionList.HidePopover ();
			targetField.StringValue = a;
			TargetChosen (a);
		}

		void OnTargetFocused()
		{
			//If we have focus, then refresh the suggestions, if required.
			if (suggestionList.IsShown) {
				return;
			}

			// Showing is deferred to a 1 ms timer instead of running inside the focus change. The
			// early return stops an open popover from requesting suggestions again.
			NSTimer.CreateScheduledTimer (TimeSpan.FromMilliseconds (1), ShowSuggestionsTimer);
		}

		void OnTargetEditingEnded ()
		{
			// The 5 ms delay lets focus settle, so HideSuggestionsTimer sees the new first
			// responder.
			NSTimer.CreateScheduledTimer (TimeSpan.FromMilliseconds (5), HideSuggestionsTimer);
		}

		void ToggleSuggestions ()
		{
			if (suggestionList.IsShown) {
				suggestionList.HidePopover ();
				return;
			}

			ShowSuggestions ();
		}

		void ShowSuggestions ()
		{
			SuggestionsRequested ();
			suggestionList.ShowRelativeTo (targetField.Frame, this.View, NSRectEdge.MinYEdge);
		}

		//The timer callback to refresh the suggestion list.
		void ShowSuggestionsTimer (NSTimer a)
		{
			ShowSuggestions ();

			bool isFirstResponder = this.View.Window.MakeFirstResponder (targetField);
		}

		void HideSuggestionsTimer(NSTimer a)
		{
			var responder = this.View.Window.FirstResponder as NSView;
			// v is null when the first responder is not a view. The popover stays open only if the
			// responder is the field or inside it, such as the field editor AppKit places in it
			// while editing.
			bool? v = responder == null ? (bool?)null : responder.IsDescendantOf (targetField);

			if (!(v.HasValue && v.Value)) {
				if (suggestionList.IsShown) {
					suggestionList.HidePopover ();
				}
			}
		}
	}

	public sealed class DialogList : NSTextFieldCell
	{
		public DialogList ()
		{
		}

		public override CGRect DrawingRectForBounds (CGRect rect)
		{
			float xOffSet = 50;
			CGRect theRect = base.DrawingRectForBounds (rect);
			// Moves the text 50 points right and narrows it by 50. For example, a base rect at x 2
			// and width 200 becomes x 52 and width 150.
			CGRect theInternalRect = new CGRect (theRect.X + xOffSet, theRect.Y, theRect.Width - xOffSet, theRect.Height);
			return theInternalRect;
		}
	}

	public sealed class PartitionHelper : NSButton
	{
		public PartitionHelper ()
		{
		}

		public override bool AcceptsFirstResponder ()
		{
			return false;
		}
	}

	public sealed class LineTable : NSViewController
	{
		NSPopover popover;
		const float PopoverWidth = 275.0f;

		public event Action<string> SuggestionSelected;
		public event Action<string> SuggestionCommand;

		ConfigTable table;
		NSView background;
		NSScrollView scrollView;

		public LineTable ()
		{
			//setup table
			table = new ConfigTable ();
			table.RowSelected += OnTableSuggestionSelected;
			table.RowRemoved += OnTableSuggestionCommand;
			scrollView = new NSScrollView ();
			scrollView.HasVerticalScroller = true;
			scrollView.AutohidesScrollers = true;
			scrollView.DrawsBackground = false;
			scrollView.DocumentView = table;
			scrollView.Frame = new CGRect (0, 0, 275, 400);

			//background we want to present to make it pretty around the table
			background = new NSView ();
			background.WantsLayer = true;
			// HSB brightness 0.85 with no saturation gives an opaque light grey behind the table.
			background.Layer.BackgroundColor = NSColor.FromDeviceHsba(0.0f, 0.0f, 1 - 0.15f, 1.0f).CGColor;

			//Create our view and add subviews
			View = new NSView ();
			View.AddSubview (background);
			View.AddSubview (scrollView);

			//construct our popover - we want something like the system address bar pop up suggestion window
			//which means no window decoration
			Popover = new NSPopover () {
				Behavior = NSPopoverBehavior.Semitransient,
				ContentViewController = this
			};
		}

		public NSPopover Popover
		{
			get {
				return popover;
			}
			private set {
				popover = value;
			}
		}

		public bool IsShown
		{
			get {
				return Popover.Shown;
			}
		}

		void ResizeToFit ()
		{
			// At most 15 rows set the height. For example, 20 rows at height 17 with spacing 2
			// give 15 × 19 = 285, the scroll view spans y 6 to 291, and the popover content
			// becomes 275 by 297, leaving 6 points above and below.
			int maxNumberOfRowsToDisplay = Math.Min (table.Rows.Count, 15);
			nfloat height = maxNumberOfRowsToDisplay * table.RowHeight + maxNumberOfRowsToDisplay * table.IntercellSpacing.Height;
			var frame = new CGRect (0, 6, PopoverWidth, height);
			scrollView.Frame = frame;
			var BackGroundFrame = new CGRect (0, frame.Y - 1, PopoverWidth, frame.Height + 2);
			background.Frame = BackGroundFrame;
			var popupFrame = new CGRect (0, 0, frame.Right + frame.Left, frame.Bottom + frame.Top);
			Popover.ContentSize = popupFrame.Size;
		}

		public void SetSuggestions (IList<string> a)
		{
			table.SetRows (a);
			ResizeToFit ();
		}

		public void ShowRelativeTo (CGRect a, NSView b, NSRectEdge c)
		{
			if (!Popover.Shown) {
				// The hover highlight is reset only when the popover actually opens.
				table.HoveredRow = -1;
				Popover.Show (a, b, c);
			}
		}

		public void HidePopover ()
		{
			// Closing is posted to the main thread, so IsShown can still be true right after this
			// returns. ClosePopover checks again because the semitransient popover may already
			// have closed itself.
			this.BeginInvokeOnMainThread (ClosePopover);
		}

		void OnTableSuggestionSelected(string a)
		{
			SuggestionSelected (a);
		}

		void OnTableSuggestionCommand(string a)
		{
			SuggestionCommand (a);
		}

		void ClosePopover ()
		{
			if (Popover.Shown) {
				Popover.Close ();
			}
		}
	}

	public sealed class NetworkSerializer : NSTextField
	{
		NSTextView label;

		public NetworkSerializer () : base()
		{
			// Commands from the field editor go to OnCommand, which decides whether each one
			// counts as a submit.
			this.DoCommandBySelector = OnCommand;
		}

		public event Action FocusGained;

		public event Action EditingEnded;

		public override bool IsFlipped
		{
			get {
				return true;
			}
		}

		public NSTextView Label
		{
			get {
				return label;
			}
			set {
				label = value;
			}
		}

		public DialogList EntryCell
		{
			get {
				return Cell as DialogList;
			}
			set {
				Cell = value;
			}
		}

		public event Action Submitted;

		bool OnCommand (NSControl a, NSTextView b, Selector c)
		{
			// A match is reported only if someone subscribes to Submitted. Returning true marks
			// the command handled, and false leaves it to default processing.
			if (Submitted != null && c.Name.Equals (BuilderResolver.IncreaseConfig (3876)))
			{
				Submitted ();
				return true;
			}
			return false;
		}

		public override void Layout ()
		{
			base.Layout ();
			// Because IsFlipped is true, the label is 6 points from the top. The cell is forced
			// into single-line scrolling on every layout pass.
			Label.Frame = new CGRect (3, 6, 55, 25);
			Cell.UsesSingleLineMode = true;
			Cell.Wraps = false;
			Cell.Scrollable = true;
		}

		public override bool BecomeFirstResponder ()
		{
			// FocusGained fires before the base call, so suggestions are scheduled even if focus
			// is refused.
			FocusGained ();
			return base.BecomeFirstResponder ();
		}

		public override void DidEndEditing (NSNotification notification)
		{
			try {
				EditingEnded ();
				base.DidEndEditing (notification);
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig (ex);
			}
		}
	}
}
