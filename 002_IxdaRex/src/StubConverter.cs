/*
 * Shows a message in a scrollable read-only text view inside an ActivatorEventArgs<bool> window
 * with two actions. It returns a task that completes with false for the first action and true for
 * the second, or false if the window is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using LocalizationResources;
using ScreenResources;

namespace IxdaRex
{
	public static class StubConverter
	{
		public static Task<bool> UncheckView(string message, NSWindow parentWindow = null)
		{
			if (parentWindow != null)
			{
				// A parent that is not visible is replaced by ClientManager.urlHeader, which
				// switches the window to modal mode instead of a sheet. A null parent stays null.
				if (!parentWindow.IsVisible)
				{
					parentWindow = ClientManager.urlHeader;
				}
			}
			var scrollView = new NSScrollView(new CoreGraphics.CGRect(0.0f, 0f, 400f, 100f));
			var contentSize = scrollView.ContentSize;
			scrollView.BackgroundColor = NSColor.Clear;
			scrollView.DrawsBackground = false;
			scrollView.HasVerticalRuler = true;
			scrollView.HasHorizontalScroller = false;
			scrollView.AutoresizingMask = (NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable);


			var textView = new NSTextView(new CoreGraphics.CGRect(0.0f, 0f, 400f, 55f));
			textView.BackgroundColor = NSColor.Clear;
			textView.DrawsBackground = false;
			textView.Editable = false;
			// The 10-point inset keeps the text away from the edges of the 400-point-wide view.
			textView.TextContainerInset = new CoreGraphics.CGSize(10f, 10f);
			textView.VerticallyResizable = true;
			textView.HorizontallyResizable = false;
			textView.AutoresizingMask = NSViewResizingMask.WidthSizable;
			textView.TextContainer.ContainerSize = new CoreGraphics.CGSize(nfloat.MaxValue, nfloat.MaxValue);
			scrollView.DocumentView = textView;

			textView.EnclosingScrollView.HasVerticalScroller = true;
			textView.Value = message;

			var t = new ActivatorEventArgs<bool>(parentWindow, scrollView, Strings.ExceptionAlertDialogTitle);
			var a = new List<ActionAttribute<bool>>();
			a.Add(ActionAttribute<bool>.UncheckView(Strings.ExceptionAlertDialogClose, false));
			a.Add(ActionAttribute<bool>.UncheckView(Strings.ExceptionAlertDialogSubmitSupportTicket, true));
			// The window title is set from DialogOkayButton here, replacing the
			// ExceptionAlertDialogTitle passed to the constructor.
			return t.ShowSheet(Strings.DialogOkayButton, true, a.ToArray());
		}
	}
}
