/*
 * Shows a fixed red sheet with centered, read-only white text over a parent window. The overload
 * taking a window attaches the sheet, and the parameterless overload ends and hides it, so the
 * calls must come in that order.
 */
using AppKit;
using Seldevel.ExceptionManagement;
using CoreGraphics;
using ObjCRuntime;
// ReSharper disable PossibleNullReferenceException
// ReSharper disable RedundantStringFormatCall

namespace IxdaRex
{
	public sealed class OptionsTree
	{
		NSWindow sheetWindow;

		public OptionsTree ()
		{
			// The zero-size frame means the text view below is created with the content view's
			// empty bounds.
			sheetWindow = new NSWindow (new CGRect (0, 0, 0, 0), NSWindowStyle.DocModal, NSBackingStore.Buffered, false);
			sheetWindow.BackgroundColor = NSColor.Red;
			sheetWindow.PreventsApplicationTerminationWhenModal = false;

			NSTextView textView = new NSTextView (sheetWindow.ContentView.Bounds);
			textView.Editable = false;
			textView.BackgroundColor = NSColor.Clear;
			textView.TextColor = NSColor.White;
			textView.Alignment = NSTextAlignment.Center;
			textView.Value = BuilderResolver.IncreaseConfig (8801);

			sheetWindow.ContentView.AddSubview(textView);
		}

		public void IncreaseConfig (NSWindow parentWindow)
		{
			NSApplication.SharedApplication.BeginSheet (sheetWindow, parentWindow);
		}

		public void IncreaseConfig ()
		{
			NSApplication.SharedApplication.EndSheet (sheetWindow);
			sheetWindow.OrderOut (sheetWindow);
		}
	}
}
