/*
 * Turns mouse, trackpad and wheel input over a time graph into changes of the view model's visible
 * period and right-edge time, and lays out the graph's subviews. Layout and most input handlers
 * measure against dti(), the bounds inset by the margins in qc. Zoom paths clamp the period
 * through LimitSpan, and both zoom and pan paths clamp the new right-edge time through
 * RebuildControl before assigning it, then raise Zoomed or Panned. The dragging and zooming flags
 * set by the mouse handlers decide whether ScrollWheel zooms or pans.
 */
using System;
using CoreGraphics;
using AppKit;
using System.Diagnostics;
namespace IxdaRex
{
	public sealed class AspectToken : NSView
	{
		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		private AddinConverter timeGraphVM;
		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		private DiskHelper backgroundView;
		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		private LineConverter latenciesView;
		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		private ImageSettings quickLiveScrollView;
		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		private DatabaseManager focusView;
		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		private ConfigProvider navigatorView;
		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		private QueueDesigner labelsView;
		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		private MethodContext tickMarksView;
		/// <summary>
		/// Supplies GetPlotElementsPerPoint, which Layout uses to turn the plot width into
		/// TimeGraphVM.PlotPointCount.
		/// </summary>
		private ProjectManager projectManager;
		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		private bool isDragging;
		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		private bool isPinching;
		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		private bool isZooming;
		/// <summary>
		/// Margins around the plot area: dti() adds categoryInstance and captionHandle to the
		/// origin and takes them, plus timerPosition and managerMap, off the size.
		/// </summary>
		public CommandScope qc;
		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		private DateTime lastRightClickDate;
		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		private double lastRightClickRightRatio;
		/// <summary>
		/// Pointer x in Superview coordinates from the previous MouseDown or MouseDragged, so each
		/// drag event pans only by the movement since the last one.
		/// </summary>
		private nfloat lastDragX;
		public AspectToken(AddinConverter timeGraphVM, ProjectManager projectManager)
		{
			// Starts from the values AddinType.IncreaseConfig fills in, then overrides the four
			// margins dti() reads: 30 left, 20 right, 16 top and 16 bottom.
			CommandScope margins = default(CommandScope);
			AddinType.IncreaseConfig(ref margins);
			margins.captionHandle = 16.0;
			margins.categoryInstance = 30.0;
			margins.managerMap = 16.0;
			margins.timerPosition = 20.0;
			this.qc = margins;
			this.TimeGraphVM = timeGraphVM;
			this.projectManager = projectManager;
		}
		/// <summary>
		/// Flipped coordinates put y = 0 at the top, so dti() moves the plot down by the top margin
		/// and the tick strip placed at the plot's Bottom lies below it.
		/// </summary>
		public override bool IsFlipped
		{
			get
			{
				bool result;
				try
				{
					result = true;
					return result;
				}
				catch (Exception ex)
				{
					ProcessSite.Instance.IncreaseConfig(ex);
				}
				result = default(bool);
				return result;
			}
		}
		public AddinConverter TimeGraphVM
		{
			get
			{
				return this.timeGraphVM;
			}
			set
			{
				this.timeGraphVM = value;
			}
		}
		public DiskHelper BackgroundView
		{
			get
			{
				return this.backgroundView;
			}
			set
			{
				this.backgroundView = value;
			}
		}
		public LineConverter LatenciesView
		{
			get
			{
				return this.latenciesView;
			}
			set
			{
				this.latenciesView = value;
			}
		}
		public ImageSettings QuickLiveScrollView
		{
			get
			{
				return this.quickLiveScrollView;
			}
			set
			{
				this.quickLiveScrollView = value;
			}
		}
		public DatabaseManager FocusView
		{
			get
			{
				return this.focusView;
			}
			set
			{
				this.focusView = value;
			}
		}
		public ConfigProvider NavigatorView
		{
			get
			{
				return this.navigatorView;
			}
			set
			{
				this.navigatorView = value;
			}
		}
		public QueueDesigner LabelsView
		{
			get
			{
				return this.labelsView;
			}
			set
			{
				this.labelsView = value;
			}
		}
		public MethodContext TickMarksView
		{
			get
			{
				return this.tickMarksView;
			}
			set
			{
				this.tickMarksView = value;
			}
		}
		public bool IsDragging
		{
			get
			{
				return this.isDragging;
			}
			private set
			{
				this.isDragging = value;
			}
		}
		public bool IsPinching
		{
			get
			{
				return this.isPinching;
			}
			private set
			{
				this.isPinching = value;
			}
		}
		public bool IsZooming
		{
			get
			{
				return this.isZooming;
			}
			private set
			{
				this.isZooming = value;
			}
		}
		/// <summary>
		/// Zoomed follows a change of both ViewPeriod and ViewRightTime; Panned follows a change of
		/// ViewRightTime alone.
		/// </summary>
		public event Action Zoomed;
		public event Action Panned;
		/// <summary>
		/// DoubleClicked and RightClicked carry the date under the pointer, found by DateAtPoint.
		/// </summary>
		public event Action<DateTime> DoubleClicked;
		public event Action<DateTime> RightClicked;
		/// <summary>
		/// Calls FunctionList.IncreaseConfig on each subview, with the loop bound taken from
		/// BitmapHelper.IncreaseConfig of the subview array.
		/// </summary>
		public void IncreaseConfig()
		{
			NSView[] subviews = this.Subviews;
			NSView nSView;
			for (int i = 0; i < (int)BitmapHelper.IncreaseConfig(subviews); i++)
			{
				nSView = subviews[i];
				FunctionList.IncreaseConfig(nSView);
			}
		}
		public override void Layout()
		{
			try
			{
				// LabelsView covers the whole bounds; the plot-area views below share the inset
				// rectangle from dti().
				CGRect bounds = base.Bounds;
				this.LabelsView.Frame = bounds;
				CGRect cGRect = this.dti();
				// The number of plotted points follows from the plot width and the project's
				// elements per point, rounded to a whole number.
				this.TimeGraphVM.PlotPointCount = (int)Math.Round(AspectType.IncreaseConfig(AddinToken.IncreaseConfig(cGRect.Width, ComponentProvider.IncreaseConfig(this.projectManager.GetPlotElementsPerPoint.Invoke()))));
				this.FocusView.Frame = cGRect;
				this.BackgroundView.Frame = cGRect;
				this.LatenciesView.Frame = cGRect;
				// The quick-scroll bar's height depends on the plot height but is held between 15
				// and 60 by this Min and the Max below.
				nfloat val = NMath.Min(ComponentProvider.IncreaseConfig(60f), DialogEditor.IncreaseConfig(cGRect.Height, ComponentProvider.IncreaseConfig(12f)));
				val = NMath.Max(val, ComponentProvider.IncreaseConfig(15f));
				this.QuickLiveScrollView.Frame = new CGRect(DialogEditor.IncreaseConfig(DialogEditor.IncreaseConfig(cGRect.Right, ComponentProvider.IncreaseConfig(10f)), ComponentProvider.IncreaseConfig(6f)), DialogEditor.IncreaseConfig(cGRect.GetMidY(), EmulatorEditor.IncreaseConfig(val, ComponentProvider.IncreaseConfig(2f))), ComponentProvider.IncreaseConfig(10f), val);
				this.NavigatorView.Frame = new CGRect(cGRect.X, DialogEditor.IncreaseConfig(DialogEditor.IncreaseConfig(LineFactory.IncreaseConfig(cGRect.Y, cGRect.Height), ComponentProvider.IncreaseConfig(10f)), ComponentProvider.IncreaseConfig(3f)), cGRect.Width, ComponentProvider.IncreaseConfig(10f));
				// The tick strip starts at the plot's bottom edge and is qc.managerMap high, the
				// same margin dti() reserves below the plot.
				this.TickMarksView.Frame = new CGRect(AspectType.IncreaseConfig(cGRect.X), AspectType.IncreaseConfig(cGRect.Bottom), AspectType.IncreaseConfig(cGRect.Width), this.qc.managerMap);
			}
			catch (Exception ex)
			{
				// Layout errors go to ProcessSite.Instance.IncreaseConfig instead of leaving the
				// layout pass.
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}
		/// <summary>
		/// Returns the plot rectangle: with the constructor's margins, x gains 30 and y 16, the
		/// width loses 50 and the height 32. Layout, point-to-date and date-to-point mapping, pinch
		/// and wheel zoom and drag panning all measure against its width.
		/// </summary>
		public CGRect dti()
		{
			return new CGRect(AspectType.IncreaseConfig(base.Bounds.X) + this.qc.categoryInstance, AspectType.IncreaseConfig(base.Bounds.Y) + this.qc.captionHandle, AspectType.IncreaseConfig(base.Bounds.Width) - this.qc.categoryInstance - this.qc.timerPosition, AspectType.IncreaseConfig(base.Bounds.Height) - this.qc.captionHandle - this.qc.managerMap);
		}
		public override void OtherMouseDown(NSEvent e)
		{
			// Only the button SolutionType.IncreaseConfig matches against 2 starts zoom mode;
			// IsZooming makes ScrollWheel zoom instead of pan until OtherMouseUp.
			if (SolutionType.IncreaseConfig(e.ButtonNumber, Database.IncreaseConfig(2)))
			{
				NSCursor.ResizeLeftRightCursor.Set();
				this.IsZooming = true;
				return;
			}
		}
		public override void OtherMouseUp(NSEvent e)
		{
			// Restores the arrow cursor and leaves zoom mode for the same button.
			if (SolutionType.IncreaseConfig(e.ButtonNumber, Database.IncreaseConfig(2)))
			{
				NSCursor.ArrowCursor.Set();
				this.IsZooming = false;
			}
		}
		public override void OtherMouseDragged(NSEvent e)
		{
			if (SolutionType.IncreaseConfig(e.ButtonNumber, Database.IncreaseConfig(2)))
			{
				return;
			}
		}
		/// <summary>
		/// Clamps a requested view period. Below 5 seconds it becomes 5 seconds; otherwise, when
		/// ComponentConverter.IncreaseConfig flags it against the license cap, it becomes that cap,
		/// which is 10 minutes by default, 2 days in standard mode and 7 days in pro mode. For
		/// example, 2 seconds becomes 5 seconds.
		/// </summary>
		private TimeSpan LimitSpan(TimeSpan span)
		{
			TimeSpan timeSpan = TimeSpan.FromMinutes(10.0);
			if (ComponentEditor.CurrentLicense.IsStdMode())
			{
				timeSpan = TimeSpan.FromDays(2.0);
			}
			else
			{
				if (ComponentEditor.CurrentLicense.IsProMode())
				{
					timeSpan = TimeSpan.FromDays(7.0);
				}
			}
			if (span.TotalSeconds < 5.0)
			{
				span = TimeSpan.FromSeconds(5.0);
			}
			else
			{
				if (ComponentConverter.IncreaseConfig(span, timeSpan))
				{
					span = timeSpan;
				}
			}
			return span;
		}
		public override void MagnifyWithEvent(NSEvent e)
		{
			// The new period is the current one scaled by a factor built from 1 and the pinch
			// magnification, then clamped by LimitSpan.
			TimeSpan timeSpan = this.LimitSpan(TimeSpan.FromMilliseconds(this.TimeGraphVM.ViewPeriod.TotalMilliseconds * AspectType.IncreaseConfig(DialogEditor.IncreaseConfig(WindowLayout.IncreaseConfig(1), e.Magnification))));
			nfloat x = this.BackgroundView.ConvertPointFromView(e.LocationInWindow, Stream.managerMap).X;
			// val comes from the pointer x in BackgroundView and the plot width; the same factor
			// weights the old period to find an anchor date and the new period to place the new
			// right edge.
			nfloat val = DialogEditor.IncreaseConfig(WindowLayout.IncreaseConfig(1), EmulatorEditor.IncreaseConfig(x, this.dti().Width));
			DateTime dateTime = DomainQueue.IncreaseConfig(this.TimeGraphVM.ViewRightTime, TimeSpan.FromMilliseconds(AspectType.IncreaseConfig(val) * this.TimeGraphVM.ViewPeriod.TotalMilliseconds));
			DateTime dt = SolutionConverter.IncreaseConfig(dateTime, TimeSpan.FromMilliseconds(timeSpan.TotalMilliseconds * AspectType.IncreaseConfig(val)));
			dt = this.RebuildControl(dt);
			// ViewPeriod is assigned only after RebuildControl ran, so that clamp used the old
			// period.
			this.TimeGraphVM.ViewPeriod = timeSpan;
			this.TimeGraphVM.ViewRightTime = dt;
			this.Zoomed();
		}
		public override void ScrollWheel(NSEvent e)
		{
			// Zoom mode applies while IsZooming or IsDragging is set or Control is held; otherwise
			// the wheel pans.
			if (this.IsZooming || this.IsDragging || e.ModifierFlags.HasFlag(NSEventModifierMask.ControlKeyMask))
			{
				TimeSpan delta;
				// Precise (trackpad) deltas change the period per point of the tick strip's width;
				// a classic wheel's DeltaY is combined with 30 through EmulatorEditor and scales
				// the whole period.
				if (e.HasPreciseScrollingDeltas)
				{
					delta = TimeSpan.FromMilliseconds(this.TimeGraphVM.ViewPeriod.TotalMilliseconds * 5.0 / AspectType.IncreaseConfig(this.TickMarksView.Frame.Width) * AspectType.IncreaseConfig(e.ScrollingDeltaY));
				}
				else
				{
					delta = TimeSpan.FromMilliseconds(this.TimeGraphVM.ViewPeriod.TotalMilliseconds * AspectType.IncreaseConfig(EmulatorEditor.IncreaseConfig(e.DeltaY, WindowLayout.IncreaseConfig(30))));
				}
				TimeSpan timeSpan = this.LimitSpan(ConnectionOptions.IncreaseConfig(this.TimeGraphVM.ViewPeriod, delta));
				nfloat x = this.BackgroundView.ConvertPointFromView(e.LocationInWindow, Stream.managerMap).X;
				nfloat val = DialogEditor.IncreaseConfig(WindowLayout.IncreaseConfig(1), EmulatorEditor.IncreaseConfig(x, this.dti().Width));
				DateTime dateTime = DomainQueue.IncreaseConfig(this.TimeGraphVM.ViewRightTime, TimeSpan.FromMilliseconds(AspectType.IncreaseConfig(val) * this.TimeGraphVM.ViewPeriod.TotalMilliseconds));
				DateTime dt = SolutionConverter.IncreaseConfig(dateTime, TimeSpan.FromMilliseconds(timeSpan.TotalMilliseconds * AspectType.IncreaseConfig(val)));
				dt = this.RebuildControl(dt);
				this.TimeGraphVM.ViewPeriod = timeSpan;
				this.TimeGraphVM.ViewRightTime = dt;
				this.Zoomed();
			}
			else
			{
				double scrollDelta;
				if (e.HasPreciseScrollingDeltas)
				{
					// Pans by ViewPeriod spread over the tick strip's width per unit of horizontal
					// delta; with 60,000 ms over a 600-point strip, each unit moves the view 100
					// ms.
					scrollDelta = this.TimeGraphVM.ViewPeriod.TotalMilliseconds / AspectType.IncreaseConfig(this.TickMarksView.Frame.Width) * AspectType.IncreaseConfig(PackageDesigner.IncreaseConfig(e.ScrollingDeltaX));
				}
				else
				{
					// A wheel without precise deltas pans with its vertical DeltaY instead.
					scrollDelta = this.TimeGraphVM.ViewPeriod.TotalMilliseconds * AspectType.IncreaseConfig(EmulatorEditor.IncreaseConfig(e.DeltaY, WindowLayout.IncreaseConfig(30)));
				}
				// The shifted right edge is clamped by RebuildControl before it is stored.
				DateTime dt2 = this.TimeGraphVM.ViewRightTime.AddMilliseconds(scrollDelta);
				this.TimeGraphVM.ViewRightTime = this.RebuildControl(dt2);
				this.Panned();
			}
		}
		public DateTime LastRightClickDate
		{
			get
			{
				return this.lastRightClickDate;
			}
			private set
			{
				this.lastRightClickDate = value;
			}
		}
		public double LastRightClickRightRatio
		{
			get
			{
				return this.lastRightClickRightRatio;
			}
			private set
			{
				this.lastRightClickRightRatio = value;
			}
		}
		/// <summary>
		/// Records the date under the pointer and raises RightClicked before handing the event on
		/// to NSView.
		/// </summary>
		public override void RightMouseDown(NSEvent e)
		{
			this.LastRightClickDate = this.IncreaseConfig(e.LocationInWindow);
			this.RightClicked(this.LastRightClickDate);
			base.RightMouseDown(e);
		}
		public override void MouseDown(NSEvent e)
		{
			// A drag in progress also puts ScrollWheel into zoom mode until MouseUp.
			this.IsDragging = true;
			this.lastDragX = this.Superview.ConvertPointFromView(e.LocationInWindow, Stream.managerMap).X;
			// A Control-click on a view with a menu is handled like a right-click: the date is
			// recorded, RightClicked is raised and the menu pops up at the event.
			if (this.MenuForEvent(e) == base.Menu)
			{
				if (e.ModifierFlags.HasFlag(NSEventModifierMask.ControlKeyMask))
				{
					this.LastRightClickDate = this.IncreaseConfig(e.LocationInWindow);
					this.RightClicked(this.LastRightClickDate);
					NSMenu.PopUpContextMenu(base.Menu, e, this);
					return;
				}
			}
		}
		public override void MouseUp(NSEvent e)
		{
			// Ends the drag started in MouseDown; a click count that SolutionType.IncreaseConfig
			// matches against 2 raises DoubleClicked with the date under the pointer.
			this.IsDragging = false;
			NSCursor.ArrowCursor.Set();
			if (SolutionType.IncreaseConfig(e.ClickCount, Database.IncreaseConfig(2)))
			{
				DateTime obj = this.IncreaseConfig(e.LocationInWindow);
				this.DoubleClicked(obj);
			}
		}
		/// <summary>
		/// Date under a window point; the ratio DateAtPoint also produces is dropped.
		/// </summary>
		public DateTime IncreaseConfig(CGPoint point)
		{
			nfloat ratio = WindowLayout.IncreaseConfig(0);
			return this.DateAtPoint(point, out ratio);
		}
		/// <summary>
		/// Maps a window point to a date: x is taken in BackgroundView coordinates, turned into a
		/// ratio against the plot width, and that share of ViewPeriod is added to ViewLeftTime.
		/// </summary>
		private DateTime DateAtPoint(CGPoint point, out nfloat ratio)
		{
			nfloat x = this.BackgroundView.ConvertPointFromView(point, Stream.managerMap).X;
			ratio = EmulatorEditor.IncreaseConfig(x, this.dti().Width);
			DateTime start = this.TimeGraphVM.ViewLeftTime;
			DateTime result = start.AddMilliseconds(this.TimeGraphVM.ViewPeriod.TotalMilliseconds * AspectType.IncreaseConfig(ratio));
			return result;
		}
		/// <summary>
		/// Maps a date to an offset inside the plot: minutes from ViewLeftTime over
		/// GraphTemporals.CustomPeriod minutes, capped at 1, then scaled by the plot width. With a
		/// 60-minute custom period, 15 minutes in gives 0.25 and 90 minutes in is capped at 1;
		/// there is no lower cap.
		/// </summary>
		public nfloat IncreaseConfig(DateTime date)
		{
			TimeSpan timeSpan = RegistryService.IncreaseConfig(date, this.TimeGraphVM.ViewLeftTime);
			float num = (float)(timeSpan.TotalMinutes / this.TimeGraphVM.GraphTemporals.CustomPeriod.TotalMinutes);
			if (num > 1f)
			{
				num = 1f;
			}
			return AddinToken.IncreaseConfig(ComponentProvider.IncreaseConfig(num), this.dti().Width);
		}
		public override void MouseDragged(NSEvent e)
		{
			NSCursor.ClosedHandCursor.Set();
			nfloat x = this.Superview.ConvertPointFromView(e.LocationInWindow, Stream.managerMap).X;
			// Only the movement since the previous event counts, because lastDragX is replaced
			// right after.
			nfloat nfloat = DialogEditor.IncreaseConfig(this.lastDragX, x);
			this.lastDragX = x;
			// The movement becomes a ratio of the plot width, and that share of ViewPeriod moves
			// the right edge.
			nfloat x2 = EmulatorEditor.IncreaseConfig(nfloat, this.dti().Width);
			DateTime start = this.TimeGraphVM.ViewRightTime;
			DateTime dt = start.AddMilliseconds(this.TimeGraphVM.ViewPeriod.TotalMilliseconds * AspectType.IncreaseConfig(x2));
			this.TimeGraphVM.ViewRightTime = this.RebuildControl(dt);
			this.Panned();
		}
		/// <summary>
		/// Clamps a candidate right-edge time. The lower limit is OldestPossibleTime moved back by
		/// a fifth of ViewPeriod, so for a 10-minute view it lies 2 minutes earlier; the start is
		/// rebuilt from that limit when Activator.IncreaseConfig flags the period-shifted date
		/// against it. It then snaps to MostRecentTime when MethodLoader.IncreaseConfig flags it
		/// against that time and AspectCollection.IncreaseConfig passes for MostRecentTime against
		/// DateTime.MinValue.
		/// </summary>
		public DateTime RebuildControl(DateTime start)
		{
			DateTime dt = DomainQueue.IncreaseConfig(start, this.TimeGraphVM.ViewPeriod);
			long num = (long)((float)this.TimeGraphVM.ViewPeriod.Ticks * 0.2f);
			DateTime dateTime = this.TimeGraphVM.OldestPossibleTime.AddTicks(-num);
			if (Activator.IncreaseConfig(dt, dateTime))
			{
				start = SolutionConverter.IncreaseConfig(dateTime, this.TimeGraphVM.ViewPeriod);
			}
			if (MethodLoader.IncreaseConfig(start, this.TimeGraphVM.MostRecentTime))
			{
				if (AspectCollection.IncreaseConfig(this.TimeGraphVM.MostRecentTime, DateTime.MinValue))
				{
					start = this.TimeGraphVM.MostRecentTime;
				}
			}
			return start;
		}
	}
}
