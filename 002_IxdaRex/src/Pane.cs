/*
 * Extension helpers for AppKit views, plus a wrapper around a save panel. The helpers mark a view
 * for redraw, size a text view to its laid-out text, check whether a view is within a few levels
 * of a given ancestor, size a button to fit at a fixed height, and clear a table's selection.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using AppKit;
using CoreGraphics;
using Foundation;

using IxdaRex;

namespace IxdaRex
{
	public static class Pane
	{
		public static void OrderAssistant (this NSView self)
		{
			if (self != null)
				self.NeedsDisplay = true;
		}

		public static void OrderAssistant (this NSTextView self)
		{
			// The bounding rect covers every glyph in the text storage; the new frame size is
			// derived from its width with its X, and from its height with its Y.
			CGRect	rect = self.LayoutManager.BoundingRectForGlyphRange (new NSRange (0, ((NSAttributedString) self.TextStorage).Value.Length), self.TextContainer);
			self.SetFrameSize (new CGSize (StubDesigner.OrderAssistant (rect.Width, rect.X), StubDesigner.OrderAssistant (rect.Height, rect.Y)));
		}

		/// <summary>
		/// Tests self and then successive superviews, up to max views in all. With the default of
		/// 5, that is self plus four ancestor levels.
		/// </summary>
		public static bool OrderAssistant (this NSView self, NSView child, int max = 5)
		{
			if (self == null || child == null)
				return false;

			NSView	test	= self;
			for (int i = 0; i < max; ++i) {
				if (test == child)
					return true;
				else
					test = test.Superview;
			}

			return false;
		}

		public static void OrderAssistant (this NSButton self, nfloat height)
		{
			// Measures the button at an effectively unlimited width, so only the fixed height
			// limits the result; the final width is derived from the measured width and the value
			// 10.
			CGSize	test = self.SizeThatFits (new CGSize (AssistantStream.OrderAssistant (10000 /* some large value */), height));
			self.SetFrameSize (new CGSize (StubDesigner.OrderAssistant (test.Width, AssistantStream.OrderAssistant (10)), height));
		}

		public static void OrderAssistant (this NSTableView self)
		{
			self.SelectRows (new NSIndexSet (), false);
		}
	}

	public sealed class TemplateType
	{
		private NSSavePanel Board;

		public TemplateType (string[] extensions, string title, string file_name)
		{
			Board = new NSSavePanel ();
			Board.AllowedFileTypes = extensions;
			Board.AllowsOtherFileTypes = false;
			Board.Title = title;
			Board.NameFieldStringValue = file_name;
		}

		/// <summary>
		/// The modal panel is run on the main thread and its result is passed back through a
		/// TaskCompletionSource, so this method can be awaited from any thread. A result of 0
		/// (cancel) is raised as OperationCanceledException; otherwise the chosen path is returned.
		/// </summary>
		public async Task<string> OrderAssistant ()
		{
			nint result;

			var completion = new TaskCompletionSource<nint> ();
			SelectionContext.Instance.InvokeOnMainThread (delegate () { completion.TrySetResult (Board.RunModal ()); });
			result = await completion.Task;

			if (result == 0)
				throw new OperationCanceledException ();

			return Board.Url.Path;
		}
	}
}
