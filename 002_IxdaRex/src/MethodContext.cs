/*
 * Draws a red triangular marker for each visible comment along the view's time axis and shows a
 * comment's text in a popover when the pointer rests near its marker. MouseMoved records the
 * pointer position and schedules a 100 ms timer if none is pending. When the timer fires,
 * UpdatePopover maps that position to a time, searches for a comment within a tolerance, and shows
 * or hides the popover. MouseExited clears the position to CGPoint.Empty, which UpdatePopover
 * treats as a signal to hide. The popover is created lazily on first use.
 */
using System;
using CoreGraphics;
using Seldevel.Model;
using Foundation;
using LocalizationResources;
using AppKit;
using System.Collections.Generic;

namespace IxdaRex
{
	public sealed class MethodContext : DiskEventArgs
	{
		/// <summary>
		/// Sets both the base width and the height of each marker triangle.
		/// </summary>
		private float markerSize = 12;
		private NSTrackingArea trackingArea;
		private Lazy<CommentPopover> popover;
		private CGPoint mouseLocation;
		private NSTimer hoverTimer;

		public MethodContext (AspectToken parent, AddinConverter source, ProjectManager context) : base (parent, source, context)
		{
			popover = new Lazy<CommentPopover> (CreatePopover);
			context.FontHelper = new VectorStream (new CoreText.CTFont (BuilderResolver.IncreaseConfig (2590), 10.5f));
		}

		public override void DrawRect (CGRect dirtyRect)
		{
			try {
				CGContext context = NSGraphicsContext.CurrentContext.GraphicsPort;
				List<IComment> comments = converter.GetVisibleComments (true);
				foreach (IComment c in comments) {
					nfloat x = settings.IncreaseConfig (c.Date);
					context.MoveTo (x, WindowLayout.IncreaseConfig (0));
					// The apex sits at the comment's x and the base spans x ± 6 at height 12; for
					// x = 100 the corners are 100, 94 and 106.
					context.AddLineToPoint (x - markerSize / 2, markerSize);
					context.AddLineToPoint (x + markerSize / 2, markerSize);
					context.SetFillColor (NSColor.Red.ColorWithAlphaComponent (0.7f).CGColor);
					context.FillPath ();
				}
				// The renderer is called after the marker loop, so whatever it draws goes over the
				// markers.
				renderer.EnableFunction (context, Bounds);
			} catch (Exception e) {
				ProcessSite.Instance.IncreaseConfig (e);
			}
		}

		public override void UpdateTrackingAreas ()
		{
			try {
				// Removing the previous area first stops areas from piling up each time the bounds
				// change.
				if (trackingArea != null) {
					RemoveTrackingArea (trackingArea);
				}
				// ActiveAlways keeps hover tracking working even when the window is not key.
				trackingArea = new NSTrackingArea (Bounds, NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways, this, EmulatorFactory.managerMap);
				AddTrackingArea (trackingArea);
				base.UpdateTrackingAreas ();
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig (ex);
			}
		}

		public override void MouseMoved (NSEvent theEvent)
		{
			base.MouseMoved (theEvent);
			mouseLocation = theEvent.LocationInWindow;
			// The timer does not repeat, so moves during a pending 100 ms interval only update
			// mouseLocation, and the lookup runs at most once per interval using the latest
			// position.
			if (hoverTimer == null || !hoverTimer.IsValid) {
				hoverTimer = NSTimer.CreateScheduledTimer (TimeSpan.FromMilliseconds (100), OnHoverTimer);
			}
		}

		private void UpdatePopover ()
		{
			// A pointer exactly at the window origin also equals CGPoint.Empty and hides the
			// popover.
			if (mouseLocation == CGPoint.Empty) {
				HidePopover ();
				return;
			}
			DateTime time = settings.IncreaseConfig (mouseLocation);
			// The tolerance is the time span covered by about 10 points of width; for example, a
			// 60,000 ms period over a width of 600 gives 100 ms per point and a 1,000 ms
			// tolerance.
			TimeSpan tolerance = TimeSpan.FromMilliseconds (converter.ViewPeriod.TotalMilliseconds / settings.dti ().Width * 10);
			IComment comment = converter.FindComment (time, tolerance, true);
			if (comment != null) {
				// The popover is anchored at the comment's own x rather than at the pointer, so it
				// lines up with the marker.
				nfloat x = settings.IncreaseConfig (comment.Date);
				var p = popover.Value;
				p.TextLabel.AttributedText = new FileResolver (comment.Contents.Trim ()).Alignment (NSTextAlignment.Center).Build ();
				p.TextLabel.ResizeToFit ();
				p.ContentSize = p.TextLabel.Bounds.Size;
				p.Show (new CGRect (x, WindowLayout.IncreaseConfig (0), WindowLayout.IncreaseConfig (1), Bounds.Height), this, NSRectEdge.MinYEdge);
				// This is done after Show, once the label sits in the popover's window.
				p.TextLabel.Window.AlphaValue = 0.7f;
			} else {
				HidePopover ();
			}
		}

		void HidePopover ()
		{
			// Checking IsValueCreated avoids building a popover just to hide it.
			if (popover.IsValueCreated) {
				if (popover.Value.Shown) {
					popover.Value.Close ();
				}
			}
		}

		public override void MouseExited (NSEvent theEvent)
		{
			mouseLocation = CGPoint.Empty;
			HidePopover ();
			base.MouseExited (theEvent);
		}

		private static CommentPopover CreatePopover ()
		{
			return new CommentPopover ();
		}

		private void OnHoverTimer (NSTimer timer)
		{
			UpdatePopover ();
		}

		sealed class CommentPopover : NSPopover
		{
			public CommentPopover ()
			{
				TextLabel = new AssemblyToken (BuilderResolver.IncreaseConfig (4244)) { VerticalPadding = WindowLayout.IncreaseConfig (4), HorizontalPadding = WindowLayout.IncreaseConfig (3) };
				this.ContentViewController = new NSViewController () { View = TextLabel };
				// With Transient behavior, AppKit closes the popover when the user interacts
				// outside it.
				Behavior = NSPopoverBehavior.Transient;
			}

			public AssemblyToken TextLabel { get; private set; }
		}
	}
}
