// Stand-in for Apple's AppKit framework (the host; draws nothing): responders, views, controls,
// cells and view controllers. Views hold their frame, subviews and flags; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
	public class NSResponder : NSObject
	{
		public NSResponder () { }

		public NSResponder (IntPtr handle) : base (handle) { }

		public virtual NSMenu Menu { get; set; }

		public virtual bool AcceptsFirstResponder () => false;

		public virtual bool BecomeFirstResponder () => true;

		public virtual bool ResignFirstResponder () => true;

		public virtual bool PerformKeyEquivalent (NSEvent theEvent) => false;

		public virtual void MouseDown (NSEvent theEvent) { }

		public virtual void MouseUp (NSEvent theEvent) { }

		public virtual void MouseDragged (NSEvent theEvent) { }

		public virtual void MouseMoved (NSEvent theEvent) { }

		public virtual void MouseEntered (NSEvent theEvent) { }

		public virtual void MouseExited (NSEvent theEvent) { }

		public virtual void RightMouseDown (NSEvent theEvent) { }

		public virtual void OtherMouseDown (NSEvent theEvent) { }

		public virtual void OtherMouseUp (NSEvent theEvent) { }

		public virtual void OtherMouseDragged (NSEvent theEvent) { }

		public virtual void ScrollWheel (NSEvent theEvent) { }

		public virtual void MagnifyWithEvent (NSEvent theEvent) { }
	}

	public partial class NSView : NSResponder
	{
		public static readonly NSString FrameChangedNotification = new NSString ("NSViewFrameDidChangeNotification");
		public static readonly NSString BoundsChangedNotification = new NSString ("NSViewBoundsDidChangeNotification");

		readonly List<NSView> subviews = new List<NSView> ();
		readonly List<NSTrackingArea> trackingAreas = new List<NSTrackingArea> ();
		CGRect frame;
		CALayer layer;
		bool wantsLayer;

		public NSView () { }

		public NSView (CGRect frameRect) { frame = frameRect; }

		public NSView (IntPtr handle) : base (handle) { }

		// The window whose content view this is (set by NSWindow.ContentView).
		internal NSWindow HostWindow;

		public virtual CGRect Frame {
			get => frame;
			set {
				var old = frame.Size;
				frame = value;
				if (old != value.Size && AutoresizesSubviews)
					ResizeSubviewsWithOldSize (old);
			}
		}

		public virtual CGRect Bounds => new CGRect (0, 0, frame.Width, frame.Height);

		public virtual void SetFrameSize (CGSize newSize) => Frame = new CGRect (frame.Location, newSize);

		public virtual void SetFrameOrigin (CGPoint newOrigin) => Frame = new CGRect (newOrigin, frame.Size);

		public virtual NSView Superview { get; private set; }

		public virtual NSView [] Subviews => subviews.ToArray ();

		public virtual NSWindow Window => HostWindow ?? Superview?.Window;

		public virtual void AddSubview (NSView aView)
		{
			aView.RemoveFromSuperview ();
			subviews.Add (aView);
			aView.Superview = this;
			aView.ViewDidMoveToSuperview ();
		}

		public virtual void RemoveFromSuperview ()
		{
			if (Superview == null)
				return;
			Superview.subviews.Remove (this);
			Superview = null;
			ViewDidMoveToSuperview ();
		}

		public virtual bool IsDescendantOf (NSView aView)
		{
			for (var v = this; v != null; v = v.Superview)
				if (v == aView)
					return true;
			return false;
		}

		public virtual void ViewDidMoveToSuperview () { }

		public virtual bool AutoresizesSubviews { get; set; } = true;

		public virtual NSViewResizingMask AutoresizingMask { get; set; }

		// Lays the subviews out again after this view's size changed from oldSize, by their masks.
		public virtual void ResizeSubviewsWithOldSize (CGSize oldSize)
		{
			var dw = frame.Width - oldSize.Width;
			var dh = frame.Height - oldSize.Height;
			foreach (var v in subviews) {
				var f = v.Frame;
				var m = v.AutoresizingMask;
				if ((m & NSViewResizingMask.WidthSizable) != 0)
					f.Width += dw;
				else if ((m & NSViewResizingMask.MinXMargin) != 0)
					f.X += dw;
				if ((m & NSViewResizingMask.HeightSizable) != 0)
					f.Height += dh;
				else if ((m & NSViewResizingMask.MinYMargin) != 0)
					f.Y += dh;
				if (f != v.Frame)
					v.Frame = f;
			}
		}

		public virtual bool Hidden { get; set; }

		public virtual nfloat AlphaValue { get; set; } = 1;

		public virtual nfloat FrameRotation { get; set; }

		public virtual bool WantsLayer {
			get => wantsLayer;
			set {
				wantsLayer = value;
				if (value && layer == null)
					layer = new CALayer ();
			}
		}

		public virtual CALayer Layer { get => layer; set => layer = value; }

		// Changes through the animator apply at once: nothing is animated here.
		public virtual NSObject Animator => this;

		public virtual bool NeedsDisplay { get; set; }

		public virtual bool NeedsLayout { get; set; }

		public virtual void SetNeedsDisplayInRect (CGRect invalidRect) => NeedsDisplay = true;

		public virtual void Layout () => NeedsLayout = false;

		public virtual void DrawRect (CGRect dirtyRect) { }

		public virtual bool IsFlipped => false;

		public virtual CGSize FittingSize => frame.Size;

		public virtual NSView NextKeyView { get; set; }

		public virtual string ToolTip { get; set; }

		public virtual string Identifier { get; set; }

		public virtual NSMenu MenuForEvent (NSEvent theEvent) => Menu;

		public virtual NSView HitTest (CGPoint aPoint)
		{
			if (Hidden || aPoint.X < frame.X || aPoint.Y < frame.Y || aPoint.X >= frame.Right || aPoint.Y >= frame.Bottom)
				return null;
			var local = new CGPoint (aPoint.X - frame.X, aPoint.Y - frame.Y);
			for (var i = subviews.Count - 1; i >= 0; i--) {
				var hit = subviews [i].HitTest (local);
				if (hit != null)
					return hit;
			}
			return this;
		}

		public virtual void AddCursorRect (CGRect aRect, NSCursor cursor) { }

		public virtual void DiscardCursorRects () { }

		public virtual void ResetCursorRects () { }

		public virtual void AddTrackingArea (NSTrackingArea trackingArea) => trackingAreas.Add (trackingArea);

		public virtual void RemoveTrackingArea (NSTrackingArea trackingArea) => trackingAreas.Remove (trackingArea);

		public virtual void UpdateTrackingAreas () { }

		// No clicks come here, so the recognizer never fires.
		public virtual void AddGestureRecognizer (NSGestureRecognizer gestureRecognizer) { }

		// Origin of this view in its window's content coordinates (frames summed up the tree).
		CGPoint OriginInWindow ()
		{
			nfloat x = 0, y = 0;
			for (var v = this; v != null && v.HostWindow == null; v = v.Superview) {
				x += v.frame.X;
				y += v.frame.Y;
			}
			return new CGPoint (x, y);
		}

		public virtual CGPoint ConvertPointFromView (CGPoint aPoint, NSView aView)
		{
			var from = aView?.OriginInWindow () ?? CGPoint.Empty;
			var to = OriginInWindow ();
			return new CGPoint (aPoint.X + from.X - to.X, aPoint.Y + from.Y - to.Y);
		}

		public virtual CGRect ConvertRectToView (CGRect aRect, NSView aView)
		{
			var from = OriginInWindow ();
			var to = aView?.OriginInWindow () ?? CGPoint.Empty;
			return new CGRect (aRect.X + from.X - to.X, aRect.Y + from.Y - to.Y, aRect.Width, aRect.Height);
		}

		public virtual void RegisterForDraggedTypes (string [] newTypes) { }

		public virtual NSDragOperation DraggingEntered (NSDraggingInfo sender) => NSDragOperation.None;

		public virtual NSDragOperation DraggingUpdated (NSDraggingInfo sender) => NSDragOperation.None;

		public virtual bool PrepareForDragOperation (NSDraggingInfo sender) => false;

		public virtual bool PerformDragOperation (NSDraggingInfo sender) => false;

		public virtual void ConcludeDragOperation (NSDraggingInfo sender) { }
	}

	public class NSControl : NSView
	{
		public NSControl () { }

		public NSControl (CGRect frameRect) : base (frameRect) { }

		public NSControl (IntPtr handle) : base (handle) { }

		public event EventHandler Activated;

		// The value, font, alignment and enabled state live in the cell, as on the host.
		public virtual NSCell Cell { get; set; } = new NSCell ();

		public virtual bool Enabled { get => Cell.Enabled; set => Cell.Enabled = value; }

		public virtual string StringValue { get => Cell.StringValue; set => Cell.StringValue = value; }

		public virtual int IntValue {
			get => (int) DoubleValue;
			set => StringValue = value.ToString (CultureInfo.InvariantCulture);
		}

		public virtual double DoubleValue {
			get { double.TryParse (StringValue, NumberStyles.Float, CultureInfo.InvariantCulture, out var v); return v; }
			set => StringValue = value.ToString (CultureInfo.InvariantCulture);
		}

		public virtual float FloatValue {
			get => (float) DoubleValue;
			set => DoubleValue = value;
		}

		public virtual NSFont Font { get => Cell.Font; set => Cell.Font = value; }

		public virtual NSTextAlignment Alignment { get => Cell.Alignment; set => Cell.Alignment = value; }

		public virtual NSObject Target { get; set; }

		public virtual bool Continuous { get; set; }

		public virtual void SizeToFit () { }

		// Sends the action: raises Activated, as the host does on a click.
		public virtual bool SendAction (Selector theAction, NSObject theTarget)
		{
			Activated?.Invoke (this, EventArgs.Empty);
			return true;
		}
	}

	public class NSCell : NSObject
	{
		public NSCell () { }

		public NSCell (IntPtr handle) : base (handle) { }

		public virtual string StringValue { get; set; } = string.Empty;

		public virtual NSFont Font { get; set; }

		public virtual NSTextAlignment Alignment { get; set; }

		public virtual NSLineBreakMode LineBreakMode { get; set; }

		public virtual bool UsesSingleLineMode { get; set; }

		public virtual bool Wraps { get; set; }

		public virtual bool Scrollable { get; set; }

		public virtual bool Enabled { get; set; } = true;

		public virtual NSImageScale ImageScale { get; set; }

		public virtual NSCellStateValue State { get; set; }

		public virtual void DrawWithFrame (CGRect cellFrame, NSView inView) { }

		public virtual CGRect DrawingRectForBounds (CGRect theRect) => theRect;
	}

	public class NSViewController : NSResponder
	{
		NSView view;

		public NSViewController () { }

		public NSViewController (IntPtr handle) : base (handle) { }

		// The view is made on first use, by LoadView, as the host does.
		public virtual NSView View {
			get {
				if (view == null)
					LoadView ();
				return view;
			}
			set => view = value;
		}

		// No nib to load: the plain controller gets an empty view.
		public virtual void LoadView () => View = new NSView ();

		public virtual void ViewWillAppear () { }

		public virtual void ViewDidLayout () { }
	}

	public class NSTitlebarAccessoryViewController : NSViewController
	{
		public NSTitlebarAccessoryViewController () { }

		public NSTitlebarAccessoryViewController (IntPtr handle) : base (handle) { }
	}

	public class NSImageView : NSControl
	{
		public NSImageView () { }

		public NSImageView (CGRect frameRect) : base (frameRect) { }

		public NSImageView (IntPtr handle) : base (handle) { }

		public virtual NSImage Image { get; set; }
	}

	public class NSGestureRecognizer : NSObject
	{
	}

	public class NSClickGestureRecognizer : NSGestureRecognizer
	{
		public NSClickGestureRecognizer (Action action) { }

		public NSClickGestureRecognizer (Action<NSClickGestureRecognizer> action) { }
	}
}
