/*
 * A flipped AppKit view that lays out a set of child views over a time graph and turns mouse,
 * scroll and pinch input into changes to the view model's start date and time span. Layout derives
 * an inner drawing rectangle from the margins and the optional jitter strip, places each child
 * relative to it, and writes a sample count back to the view model. Pinching and modified
 * scrolling resize the span, while plain scrolling and dragging shift the start date. Both paths
 * pass through ClampStartDate and then raise SpanChanged or StartDateChanged. Those events are
 * invoked directly, so each one needs a handler before input arrives.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace IxdaRex
{
	public sealed class BookmarkDictionary : NSView
	{
		/// <summary>
		/// In GetDrawingBounds, versionLength is the left margin, rootValues the top, wrapperCount
		/// the right and urlHeader the bottom, which also holds the tick strip.
		/// </summary>
		public PaneStack Margins = new PaneStack{
			rootValues = 16,
			versionLength = 30,
			urlHeader = 16,
			wrapperCount = 20
		};
		public static float ScaleFactor;

		FileAttribute plotOptions;

		public BookmarkDictionary (EditorStream timeGraphVM, FileAttribute plotOptions)
		{
			this.TimeGraphVM = timeGraphVM;
			this.plotOptions=plotOptions;
		}

		/// <summary>
		/// With a flipped view, y grows downward, so the top margin starts at Bounds.Y and the tick
		/// strip sits below drawingBounds.Bottom.
		/// </summary>
		public override bool IsFlipped {
			get {
				return true;
			}
		}

		public EditorStream TimeGraphVM { get; set; }

		public SelectionAttribute BackgroundView { get; set; }

		public ConnectionDesigner JitterView { get; set; }

		public PaneScope LatenciesView { get; set; }

		public CommandCollection QuickLiveScrollView { get; set; }

		public ToolboxHelper FocusView { get; set; }

		public PageTree NavigatorView { get; set; }

		public Icon LabelsView { get; set; }

		public WindowTable TickMarksView { get; set; }

		public bool IsDragging { get; private set; }

		public bool IsPinching { get; private set; }

		public bool IsZooming { get; private set; }

		public event Action SpanChanged;

		public event Action StartDateChanged;

		public event Action<DateTime> DateDoubleClicked;

		public event Action<DateTime> DateRightClicked;

		public void ClearSubviews ()
		{
			foreach (var subview in Subviews) {
				subview.RemoveFromSuperview ();
			}
		}

		public override void Layout ()
		{
			var bounds = Bounds;
			LabelsView.Frame = bounds;
			var drawingBounds = GetDrawingBounds();
			// The jitter view is updated only when the model's flag differs, so ExitAction runs
			// once, at the moment jitter switches on.
			var jitterOn = TimeGraphVM.JitterEnabled;
			if (JitterView.Enabled != jitterOn) {
				JitterView.Enabled = jitterOn;
				if (jitterOn) {
					TimeGraphVM.ExitAction ();
				}
			}
			JitterView.Frame = new CGRect ((double)drawingBounds.X, (double)Bounds.Y + Margins.rootValues, (double)drawingBounds.Width, JitterView.Enabled ? plotOptions.urlHeader.JitterGraphHeight : 0);
			// The result is the drawing width times plot elements per point, rounded; for example,
			// 500 points at 2 per point gives 1000.
			TimeGraphVM.RegisterFile = (int)Math.Round ((double)(drawingBounds.Width * (nfloat)plotOptions.GetPlotElementsPerPoint ()));
			FocusView.Frame = drawingBounds;
			BackgroundView.Frame = drawingBounds;
			LatenciesView.Frame = drawingBounds;
			// The slider height is 12 less than the drawing height, kept between 15 and 60; for
			// example, a height of 50 gives 38 and a height of 20 gives 15.
			var sliderHeight = (nfloat)Math.Min (60, (drawingBounds.Height - 12));
			sliderHeight = (nfloat)Math.Max (sliderHeight, 15);
			QuickLiveScrollView.Frame = new CGRect (drawingBounds.Right - 10 - 6, drawingBounds.GetMidY () - sliderHeight / 2, 10, sliderHeight);
			NavigatorView.Frame = new CGRect (drawingBounds.X, drawingBounds.Bottom - 10 - 3, drawingBounds.Width, 10);
			TickMarksView.Frame = new CGRect ((double)drawingBounds.X, (double)drawingBounds.Bottom, (double)drawingBounds.Width, Margins.urlHeader);
		}

		/// <summary>
		/// When jitter is on, its height plus a 6-point gap is taken from the top as well. For
		/// example, 400 by 300 bounds without jitter give x 30, y 16, width 350 and height 268.
		/// </summary>
		public CGRect GetDrawingBounds()
		{
			nfloat jitterHeight = 0;
			if (TimeGraphVM.JitterEnabled) {
				jitterHeight = plotOptions.urlHeader.JitterGraphHeight + 6;
			}
			return new CGRect (Bounds.X + Margins.versionLength, Bounds.Y + Margins.rootValues + jitterHeight, Bounds.Width - Margins.versionLength - Margins.wrapperCount, Bounds.Height - Margins.rootValues - Margins.urlHeader - jitterHeight);
		}

		public override void OtherMouseDown (NSEvent e)
		{
			// Button number 2 is the middle mouse button. While it is held, IsZooming makes
			// ScrollWheel resize the span instead of panning.
			if (e.ButtonNumber==2) {
				NSCursor.ResizeLeftRightCursor.Set ();
				IsZooming = true;
			}
		}

		public override void OtherMouseUp (NSEvent e)
		{
			if (e.ButtonNumber == 2) {
				NSCursor.ArrowCursor.Set();
				IsZooming = false;
			}
		}

		public override void OtherMouseDragged (NSEvent e)
		{
		}

		/// <summary>
		/// The span is clamped between 5 seconds and a licence-based maximum: 2 days in std mode, 7
		/// days in pro mode, otherwise 10 minutes.
		/// </summary>
		TimeSpan BoundedTimeSpan(TimeSpan t)
		{
			var max = TimeSpan.FromMinutes(10);
			if (NodeEventArgs.CurrentLicense.IsStdMode()) {
				max = TimeSpan.FromDays(2);
			} else if (NodeEventArgs.CurrentLicense.IsProMode()) {
				max = TimeSpan.FromDays(7);
			}
			if (t.TotalSeconds < 5) {
				t = TimeSpan.FromSeconds(5);
			} else if (t > max) {
				t = max;
			}
			return t;
		}

		public override void MagnifyWithEvent (NSEvent e)
		{
			// A positive magnification shrinks the span; for example, 0.1 turns 60 s into 54 s.
			var newSpan = BoundedTimeSpan(TimeSpan.FromMilliseconds(TimeGraphVM.GraphTimeSpan.TotalMilliseconds * (double)(1.0 - e.Magnification)));
			nfloat locXInView = BackgroundView.ConvertPointFromView(e.LocationInWindow, PaneDictionary.urlHeader).X;
			// Overall, the new start equals the old start plus frac times the old span minus the
			// new span. With a pointer a quarter of the way across, frac is 0.75, so going from 60
			// s to 54 s moves the start 4.5 s later.
			var frameWidth = (nfloat)1.0 - locXInView / GetDrawingBounds().Width;
			var dateAtPinch = TimeGraphVM.StartDate.AddMilliseconds((double)frameWidth * TimeGraphVM.GraphTimeSpan.TotalMilliseconds);
			var newStart = dateAtPinch - TimeSpan.FromMilliseconds(newSpan.TotalMilliseconds * (double)frameWidth);
			newStart = ClampStartDate (newStart);
			TimeGraphVM.GraphTimeSpan = newSpan;
			TimeGraphVM.StartDate = newStart;
			SpanChanged();
		}

		public override void ScrollWheel (NSEvent e)
		{
			// The scroll zooms while the middle button is held, while dragging, or while Command
			// is down; otherwise it pans.
			if (IsZooming || IsDragging || e.ModifierFlags.HasFlag (NSEventModifierMask.CommandKeyMask)) {
				TimeSpan adjustedTime;
				if (e.HasPreciseScrollingDeltas) {
					// For trackpad deltas, the change is the span times 5 times deltaY over the
					// tick width; for example, a 60000 ms span, 600 points and a deltaY of 2 add
					// 1000 ms.
					adjustedTime = TimeSpan.FromMilliseconds (TimeGraphVM.GraphTimeSpan.TotalMilliseconds * 5 / (double)TickMarksView.Frame.Width * (double)e.ScrollingDeltaY);
				} else {
					adjustedTime = TimeSpan.FromMilliseconds (TimeGraphVM.GraphTimeSpan.TotalMilliseconds * (double)(e.DeltaY / 30));
				}
				var newSpan = BoundedTimeSpan (TimeGraphVM.GraphTimeSpan + adjustedTime);
				nfloat locXInView = BackgroundView.ConvertPointFromView (e.LocationInWindow, PaneDictionary.urlHeader).X;
				var frameWidth = (nfloat)1.0 - locXInView / GetDrawingBounds ().Width;
				var dateAtPinch = TimeGraphVM.StartDate.AddMilliseconds ((double)frameWidth * TimeGraphVM.GraphTimeSpan.TotalMilliseconds);
				var newStart = dateAtPinch - TimeSpan.FromMilliseconds (newSpan.TotalMilliseconds * (double)frameWidth);
				newStart = ClampStartDate (newStart);
				TimeGraphVM.GraphTimeSpan = newSpan;
				TimeGraphVM.StartDate = newStart;
				SpanChanged ();
			} else {
				double delta;
				if (e.HasPreciseScrollingDeltas) {
					// A precise horizontal scroll pans by span per tick-width point, negated.
					// Coarse wheels pan by deltaY over 30 of the span.
					delta = TimeGraphVM.GraphTimeSpan.TotalMilliseconds / (double)TickMarksView.Frame.Width * (double)(-e.ScrollingDeltaX);
				}
				else {
					delta = TimeGraphVM.GraphTimeSpan.TotalMilliseconds * (double)(e.DeltaY / 30);
				}
				var newStart = TimeGraphVM.StartDate.AddMilliseconds(delta);
				TimeGraphVM.StartDate = ClampStartDate (newStart);
				StartDateChanged ();
			}
		}

		public DateTime LastRightClickDate { get; private set; }
		public double LastRightClickRightRatio { get; private set; }

		public override void RightMouseDown (NSEvent e)
		{
			LastRightClickDate = DateForLocation (e.LocationInWindow);
			DateRightClicked(LastRightClickDate);
			// The base call keeps AppKit's default right-click handling, such as showing the
			// view's menu.
			base.RightMouseDown (e);
		}

		public override void MouseDown (NSEvent e)
		{
			IsDragging = true;
			// This x, in superview coordinates, is the anchor that MouseDragged measures each step
			// against.
			xOffset = Superview.ConvertPointFromView (e.LocationInWindow, PaneDictionary.urlHeader).X;
			if (MenuForEvent(e)==Menu) {
				// Command-click over the view's own menu behaves like a right-click: it records
				// the date, raises the event and pops up the menu.
				if (e.ModifierFlags.HasFlag(NSEventModifierMask.CommandKeyMask)) {
					LastRightClickDate = DateForLocation(e.LocationInWindow);
					DateRightClicked(LastRightClickDate);
					NSMenu.PopUpContextMenu(Menu, e, this);
				}
			}
		}

		public override void MouseUp (NSEvent e)
		{
			IsDragging = false;
			NSCursor.ArrowCursor.Set ();
			if (e.ClickCount == 2) {
				var date = DateForLocation (e.LocationInWindow);
				DateDoubleClicked (date);
			}
		}

		public DateTime DateForLocation(CGPoint a)
		{
			nfloat frameWidth = (nfloat)0;
			return DateForLocation (a, out frameWidth);
		}

		/// <summary>
		/// The date is the fraction of the drawing width at the point, times the span, added to
		/// DisplayedStartDate rather than StartDate.
		/// </summary>
		DateTime DateForLocation(CGPoint a, out nfloat frameWidth)
		{
			nfloat locXInView = BackgroundView.ConvertPointFromView(a, PaneDictionary.urlHeader).X;
			frameWidth = locXInView / GetDrawingBounds().Width;
			var dateAtMouse = TimeGraphVM.DisplayedStartDate.AddMilliseconds (TimeGraphVM.GraphTimeSpan.TotalMilliseconds * (double)frameWidth);
			return dateAtMouse;
		}

		/// <summary>
		/// This divides by GraphTemporals.UncheckView instead of GraphTimeSpan. The percent is
		/// capped at 1 but has no lower bound, so dates before the start give negative positions.
		/// </summary>
		public nfloat PositionForDate(DateTime a)
		{
			var pt = a - TimeGraphVM.DisplayedStartDate;
			float percent = (float)(pt.TotalMinutes / TimeGraphVM.GraphTemporals.UncheckView.TotalMinutes);
			if (percent > 1) {
				percent = 1;
			}
			return ((nfloat)percent) * GetDrawingBounds().Width;
		}

		nfloat xOffset;

		public override void MouseDragged (NSEvent e)
		{
			NSCursor.ClosedHandCursor.Set ();
			nfloat xCurrent = Superview.ConvertPointFromView (e.LocationInWindow, PaneDictionary.urlHeader).X;
			// Moving the pointer right gives a negative delta, which moves the start earlier; for
			// example, 50 points of a 500-point width with a 60 s span moves it 6 s back.
			nfloat xDelta = xOffset - xCurrent;
			xOffset = xCurrent;
			var frameWidth = xDelta / GetDrawingBounds().Width;
			var newStartDate = TimeGraphVM.StartDate.AddMilliseconds(TimeGraphVM.GraphTimeSpan.TotalMilliseconds * (double)frameWidth);
			TimeGraphVM.StartDate = ClampStartDate (newStartDate);

			StartDateChanged();
		}

		/// <summary>
		/// The window's end is first kept 20% of the span before OrderMenu; for example, a
		/// 10-minute span puts the start no later than OrderMenu minus 12 minutes. RegisterQueue
		/// then caps the start, unless it is MinValue. The cap is applied last, so it takes
		/// precedence.
		/// </summary>
		public DateTime ClampStartDate(DateTime a)
		{
			var maxDate = a + TimeGraphVM.GraphTimeSpan;
			long adjust = (long)(TimeGraphVM.GraphTimeSpan.Ticks * .2f);
			var maxStartDate = TimeGraphVM.OrderMenu.AddTicks (-adjust);
			if (maxDate > maxStartDate) {
				a = maxStartDate - TimeGraphVM.GraphTimeSpan;
			}
			if (a > TimeGraphVM.RegisterQueue) {
				if(TimeGraphVM.RegisterQueue != DateTime.MinValue)
				{
					a = TimeGraphVM.RegisterQueue;
				}
			}
			return a;
		}
	}
}
