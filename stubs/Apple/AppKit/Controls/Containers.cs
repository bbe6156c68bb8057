// Stand-in for Apple's AppKit framework (the host; draws nothing): views that hold other views —
// boxes, split views, scroll views (with their clip view), tab views and popovers. They keep their
// content in place; split views lay their panes out along the split, asking their delegate.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public enum NSBoxType
	{
		Primary = 0,
	}

	public enum NSBorderType
	{
		NoBorder = 0,
	}

	public enum NSSplitViewDividerStyle
	{
		Thick = 1,
		Thin = 2,
		PaneSplitter = 3,
	}

	public enum NSPopoverBehavior
	{
		ApplicationDefined = 0,
		Transient = 1,
		Semitransient = 2,
	}

	public enum NSRectEdge
	{
		MinYEdge = 1,
		MaxYEdge = 3,
	}

	public class NSBox : NSView
	{
		NSView contentView;

		public NSBox () { }

		public virtual NSBoxType BoxType { get; set; }

		public virtual string Title { get; set; } = string.Empty;

		public virtual NSView ContentView {
			get => contentView;
			set {
				contentView?.RemoveFromSuperview ();
				contentView = value;
				if (value != null)
					AddSubview (value);
			}
		}
	}

	public class NSSplitView : NSView
	{
		public NSSplitView () { }

		public NSSplitView (IntPtr handle) : base (handle) { }

		public virtual NSSplitViewDelegate Delegate { get; set; }

		// Vertical: panes side by side; otherwise stacked.
		public virtual bool IsVertical { get; set; }

		public virtual NSSplitViewDividerStyle DividerStyle { get; set; } = NSSplitViewDividerStyle.Thick;

		public virtual nfloat DividerThickness => DividerStyle == NSSplitViewDividerStyle.Thin ? 1 : 9;

		nfloat Along (CGRect r) => IsVertical ? r.Width : r.Height;

		CGRect Pane (nfloat position, nfloat length)
			=> IsVertical ? new CGRect (position, 0, length, Frame.Height) : new CGRect (0, position, Frame.Width, length);

		// The change in size is shared among the panes the delegate lets change; the panes are laid
		// out one after another with a divider between.
		public override void ResizeSubviewsWithOldSize (CGSize oldSize)
		{
			var panes = Subviews;
			if (panes.Length == 0)
				return;
			var adjustable = panes.Where (v => Delegate?.ShouldAdjustSize (this, v) ?? true).ToList ();
			if (adjustable.Count == 0)
				adjustable = panes.ToList ();
			var share = (Along (Frame) - (IsVertical ? oldSize.Width : oldSize.Height)) / adjustable.Count;
			nfloat position = 0;
			foreach (var pane in panes) {
				var length = Along (pane.Frame) + (adjustable.Contains (pane) ? share : 0);
				pane.Frame = Pane (position, length < 0 ? 0 : length);
				position += Along (pane.Frame) + DividerThickness;
			}
		}

		public virtual void SetPositionOfDivider (nfloat position, nint dividerIndex)
		{
			var before = Subviews [(int) dividerIndex];
			var after = Subviews [(int) dividerIndex + 1];
			var start = IsVertical ? before.Frame.X : before.Frame.Y;
			var end = IsVertical ? after.Frame.Right : after.Frame.Bottom;
			before.Frame = Pane (start, position - start);
			after.Frame = Pane (position + DividerThickness, end - position - DividerThickness);
		}
	}

	public class NSSplitViewDelegate : NSObject
	{
		public virtual bool ShouldAdjustSize (NSSplitView splitView, NSView view) => true;

		// Asked while the user drags a divider; no one drags here.
		public virtual nfloat ConstrainSplitPosition (NSSplitView splitView, nfloat proposedPosition, nint subviewDividerIndex)
			=> proposedPosition;

		public virtual nfloat SetMaxCoordinateOfSubview (NSSplitView splitView, nfloat proposedMaximumPosition, nint subviewDividerIndex)
			=> proposedMaximumPosition;
	}

	public class NSClipView : NSView
	{
		public NSClipView (CGRect frameRect) : base (frameRect) { }

		public virtual bool PostsBoundsChangedNotifications { get; set; }
	}

	public class NSScrollView : NSView
	{
		NSView documentView;

		public NSScrollView () : this (CGRect.Empty) { }

		public NSScrollView (CGRect frameRect) : base (frameRect)
		{
			ContentView = new NSClipView (Bounds) { AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable };
			AddSubview (ContentView);
		}

		public NSScrollView (IntPtr handle) : base (handle)
		{
			ContentView = new NSClipView (Bounds) { AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable };
			AddSubview (ContentView);
		}

		public virtual NSClipView ContentView { get; }

		public virtual CGSize ContentSize => ContentView.Frame.Size;

		public virtual NSView DocumentView {
			get => documentView;
			set {
				documentView?.RemoveFromSuperview ();
				documentView = value;
				if (value != null)
					ContentView.AddSubview (value);
			}
		}

		public virtual NSColor BackgroundColor { get; set; }

		public virtual bool DrawsBackground { get; set; } = true;

		public virtual NSBorderType BorderType { get; set; }

		public virtual bool HasVerticalScroller { get; set; }

		public virtual bool HasHorizontalScroller { get; set; }

		public virtual bool HasVerticalRuler { get; set; }

		public virtual bool AutohidesScrollers { get; set; }
	}

	public class NSTabViewItem : NSObject
	{
		public virtual string Label { get; set; }

		public virtual NSView View { get; set; }
	}

	// Shows the view of the selected item in its content rectangle.
	public class NSTabView : NSView
	{
		readonly List<NSTabViewItem> items = new List<NSTabViewItem> ();
		NSTabViewItem selected;

		public NSTabView (CGRect frameRect) : base (frameRect) { }

		public virtual CGRect ContentRect => Bounds;

		public virtual void Add (NSTabViewItem tabViewItem)
		{
			items.Add (tabViewItem);
			if (selected == null)
				SelectAt (items.Count - 1);
		}

		public virtual void SelectAt (nint index)
		{
			selected?.View?.RemoveFromSuperview ();
			selected = items [(int) index];
			if (selected.View != null)
				AddSubview (selected.View);
		}
	}

	public class NSPopover : NSResponder
	{
		public NSPopover () { }

		public NSPopover (IntPtr handle) : base (handle) { }

		public virtual NSPopoverBehavior Behavior { get; set; }

		public virtual NSViewController ContentViewController { get; set; }

		public virtual CGSize ContentSize { get; set; }

		public virtual bool Shown { get; private set; }

		public virtual void Show (CGRect relativePositioningRect, NSView positioningView, NSRectEdge preferredEdge) => Shown = true;

		public virtual void Close () => Shown = false;
	}
}
