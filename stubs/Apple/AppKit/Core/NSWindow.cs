// Stand-in for Apple's AppKit framework (the host; draws nothing): windows and panels, their
// delegates and controllers. A window holds its frame, title and content; ordering it front marks
// it visible.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public interface INSWindowDelegate
	{
	}

	public class NSWindowDelegate : NSObject, INSWindowDelegate
	{
		public virtual bool WindowShouldClose (NSObject sender) => true;

		public virtual void WillClose (NSNotification notification) { }
	}

	public delegate bool NSObjectPredicate (NSObject sender);

	public class NSWindow : NSResponder
	{
		static long lastNumber;

		NSView contentView;
		NSViewController contentViewController;
		CGRect frame;

		public NSWindow () : this (CGRect.Empty, NSWindowStyle.Titled, NSBackingStore.Buffered, false) { }

		public NSWindow (CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool defer)
		{
			frame = contentRect;
			StyleMask = aStyle;
			WindowNumber = (nint) System.Threading.Interlocked.Increment (ref lastNumber);
			ContentView = new NSView (new CGRect (0, 0, contentRect.Width, contentRect.Height));
		}

		public NSWindow (CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool defer, NSScreen screen)
			: this (contentRect, aStyle, bufferingType, defer) { }

		public NSWindow (IntPtr handle) : base (handle) { }

		public event EventHandler WillClose;

		public event EventHandler DidResignKey;

		public NSObjectPredicate WindowShouldClose { get; set; }

		public virtual INSWindowDelegate Delegate { get; set; }

		public virtual string Title { get; set; } = string.Empty;

		public virtual NSWindowStyle StyleMask { get; set; }

		public virtual NSWindowCollectionBehavior CollectionBehavior { get; set; }

		public virtual NSColor BackgroundColor { get; set; }

		public virtual CGSize MinSize { get; set; }

		public virtual nfloat AlphaValue { get; set; } = 1;

		public virtual bool AutorecalculatesKeyViewLoop { get; set; }

		public virtual bool TitlebarAppearsTransparent { get; set; }

		public virtual bool PreventsApplicationTerminationWhenModal { get; set; } = true;

		public virtual nint WindowNumber { get; }

		public virtual bool IsVisible { get; set; }

		public virtual bool CanBecomeKeyWindow => true;

		public virtual bool CanBecomeMainWindow => true;

		public virtual NSResponder FirstResponder { get; private set; }

		public virtual CGRect Frame => frame;

		public virtual void SetFrame (CGRect frameRect, bool display)
		{
			frame = frameRect;
			contentView?.SetFrameSize (frameRect.Size);
		}

		// Window content coordinates to screen coordinates.
		public virtual CGRect ConvertRectToScreen (CGRect aRect) => new CGRect (aRect.X + frame.X, aRect.Y + frame.Y, aRect.Width, aRect.Height);

		public virtual void SetContentSize (CGSize aSize) => SetFrame (new CGRect (frame.Location, aSize), true);

		public virtual NSView ContentView {
			get => contentView;
			set {
				if (contentView != null)
					contentView.HostWindow = null;
				contentView = value;
				if (value != null) {
					value.RemoveFromSuperview ();
					value.HostWindow = this;
				}
			}
		}

		public virtual NSViewController ContentViewController {
			get => contentViewController;
			set {
				contentViewController = value;
				ContentView = value?.View;
			}
		}

		public virtual bool MakeFirstResponder (NSResponder aResponder)
		{
			if (FirstResponder != null && FirstResponder != aResponder && !FirstResponder.ResignFirstResponder ())
				return false;
			if (aResponder != null && !aResponder.BecomeFirstResponder ())
				return false;
			FirstResponder = aResponder;
			return true;
		}

		public virtual void BecomeKeyWindow () { }

		public virtual void Center () { }

		public virtual CGPoint CascadeTopLeftFromPoint (CGPoint topLeftPoint) => new CGPoint (topLeftPoint.X + 20, topLeftPoint.Y + 20);

		public virtual void OrderFront (NSObject sender) => Show ();

		public virtual void MakeKeyAndOrderFront (NSObject sender)
		{
			Show ();
			if (CanBecomeKeyWindow && !IsKeyWindow) {
				NSApplication.SharedApplication.KeyWindow = this;
				BecomeKeyWindow ();
			}
		}

		public virtual void OrderWindow (NSWindowOrderingMode place, nint relativeTo) => Show ();

		public virtual void OrderOut (NSObject sender)
		{
			IsVisible = false;
			if (IsKeyWindow)
				NSApplication.SharedApplication.KeyWindow = null;
		}

		public virtual bool IsKeyWindow => NSApplication.SharedApplication.KeyWindow == this;

		// The stand-in keeps no separate main window: the key window is main when it may be.
		public virtual bool IsMainWindow => IsKeyWindow && CanBecomeMainWindow;

		void Show ()
		{
			if (IsVisible)
				return;
			NSApplication.SharedApplication.AddWindow (this);
			contentViewController?.ViewWillAppear ();
			IsVisible = true;
		}

		public virtual void ToggleFullScreen (NSObject sender) => StyleMask ^= NSWindowStyle.FullScreenWindow;

		public virtual void LayoutIfNeeded () { }

		public virtual void UpdateConstraintsIfNeeded () { }

		public virtual void AddTitlebarAccessoryViewController (NSTitlebarAccessoryViewController childViewController) { }

		// Set by NSAlert.BeginSheetForResponse; runs when the sheet ends.
		internal Action<nint> SheetEnded;

		internal void EndAsSheet (nint returnCode)
		{
			OrderOut (this);
			var ended = SheetEnded;
			SheetEnded = null;
			ended?.Invoke (returnCode);
		}

		public virtual void EndSheet (NSWindow sheetWindow) => sheetWindow.EndAsSheet ((nint) (long) NSModalResponse.Stop);

		public virtual void EndSheet (NSWindow sheetWindow, nint returnCode) => sheetWindow.EndAsSheet (returnCode);

		// Asks WindowShouldClose (or the delegate) first, as a click on the close button does.
		public virtual void PerformClose (NSObject sender)
		{
			var ok = WindowShouldClose != null ? WindowShouldClose (sender) : (Delegate as NSWindowDelegate)?.WindowShouldClose (this) ?? true;
			if (ok)
				Close ();
		}

		public virtual void Close ()
		{
			(Delegate as NSWindowDelegate)?.WillClose (NSNotification.FromName (new NSString ("NSWindowWillCloseNotification"), this));
			WillClose?.Invoke (this, EventArgs.Empty);
			OrderOut (this);
			NSApplication.SharedApplication.RemoveWindow (this);
		}
	}

	public class NSPanel : NSWindow
	{
		public NSPanel (CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool defer)
			: base (contentRect, aStyle, bufferingType, defer) { }

		public virtual bool FloatingPanel { get; set; }

		public virtual bool HidesOnDeactivate { get; set; } = true;
	}

	public class NSWindowController : NSResponder
	{
		public NSWindowController () { }

		public NSWindowController (NSWindow window) { Window = window; }

		public NSWindowController (IntPtr handle) : base (handle) { }

		public virtual NSWindow Window { get; set; }

		public virtual NSViewController ContentViewController {
			get => Window?.ContentViewController;
			set => Window.ContentViewController = value;
		}

		public virtual void Close () => Window?.Close ();
	}
}
