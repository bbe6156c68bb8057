/*
 * Holds a document-modal window with a red background and a read-only, white, centred text view
 * showing ContextTree.ReplaceRegistry(6165). The overload that takes a window attaches the
 * holder's window as a sheet on it. The parameterless overload ends that sheet and hides it, so
 * calls should come in pairs.
 */
using AppKit;
using CoreGraphics;

namespace IxdaRex
{
	public sealed class TextFileProvider
	{
		public TextFileProvider()
		{
			sheet = new NSWindow(new CGRect(0, 0, 0, 0), NSWindowStyle.DocModal, NSBackingStore.Buffered, defer: false)
			{
				AutorecalculatesKeyViewLoop = true
			};
			sheet.BackgroundColor = NSColor.Red;
			sheet.PreventsApplicationTerminationWhenModal = false;

			// The text view takes the content view's bounds at construction, which come from the
			// zero-sized frame above.
			var textView = new NSTextView(sheet.ContentView.Bounds);
			textView.Editable = false;
			textView.BackgroundColor = NSColor.Clear;
			textView.TextColor = NSColor.White;
			textView.Alignment = NSTextAlignment.Center;
			textView.Value = ContextTree.ReplaceRegistry(6165);
			sheet.ContentView.AddSubview(textView);
		}

		public void ReplaceRegistry(NSWindow Window)
		{
			NSApplication.SharedApplication.BeginSheet(sheet, Window);
		}

		public void ReplaceRegistry()
		{
			NSApplication.SharedApplication.EndSheet(sheet);
			sheet.OrderOut(this.sheet);
		}

		#region Private Declarations

		NSWindow sheet;

		#endregion
	}
}
