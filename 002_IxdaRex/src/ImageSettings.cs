/*
 * A view that can be made clickable: SetClickable stores the flag and sets the view's alpha, and
 * while the flag is set, hovering shows a pointing-hand cursor and a qualifying mouse-up raises
 * Clicked. It paints a translucent filled shape across its bounds. Exceptions from drawing and
 * from tracking-area setup are passed to ProcessSite.Instance instead of propagating.
 */
using System;
using LocalizationResources;
using AppKit;
using Foundation;
using CoreGraphics;


namespace IxdaRex
{
	public sealed class ImageSettings : DiskEventArgs
	{
		private bool clickable;

		public ImageSettings (IntPtr handle) : base (handle)
		{
		}

		/// <summary>
		/// Sets the tooltip text and an initial alpha, so the view starts in its unclickable
		/// appearance until SetClickable is called.
		/// </summary>
		public ImageSettings (AspectToken parent, AddinConverter source, ProjectManager context) : base (parent, source, context)
		{
			ToolTip = Strings.TimeGraphQuickLiveScrollToolTip;
			AlphaValue = WindowLayout.IncreaseConfig (0);
		}

		public static float managerMap;
		public static float categoryInstance;
		public static float timerPosition;
		public static float captionHandle;

		public event Action Clicked;

		public void SetClickable (bool value)
		{
			clickable = value;
			// The alpha goes through the Animator-derived object rather than directly on the view,
			// and toggles between the values derived from 1 and 0.
			DialogSet.IncreaseConfig (Animator).AlphaValue = WindowLayout.IncreaseConfig (value ? 1 : 0);
		}

		public override void UpdateTrackingAreas ()
		{
			try {
				AddTrackingArea (new NSTrackingArea (Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveInKeyWindow, this, EmulatorFactory.managerMap));
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig (ex);
			}
		}

		public override void MouseEntered (NSEvent theEvent)
		{
			if (clickable) {
				NSCursor.PointingHandCursor.Set ();
			}
		}

		public override void MouseExited (NSEvent theEvent)
		{
			NSCursor.ArrowCursor.Set ();
		}

		public override void MouseUp (NSEvent theEvent)
		{
			if (clickable && theEvent.ClickCount == Database.IncreaseConfig (1)) {
				Clicked ();
			}
			// The base handler runs whether or not Clicked fired, so the base class still receives
			// every mouse-up.
			base.MouseUp (theEvent);
		}

		public override void DrawRect (CGRect dirtyRect)
		{
			try {
				CGContext context = NSGraphicsContext.CurrentContext.GraphicsPort;
				// The three points form a single subpath, and FillPath closes it implicitly,
				// giving a shape from the bottom-left corner to just below the top-right corner
				// and back up to the top edge.
				context.AddLines (new[] { new CGPoint (0f, 0f), new CGPoint (Bounds.Width, Bounds.Height - 2f), new CGPoint (WindowLayout.IncreaseConfig (0), Bounds.Height) });
				context.SetFillColor (VectorStack.IncreaseConfig (ReferenceStack.FromRgbF (0f, 0f, 0.1f, 0.08f)));
				context.FillPath ();
			} catch (Exception e) {
				ProcessSite.Instance.IncreaseConfig (e);
			}
		}
	}
}
