/*
 * Extension methods for AppKit views. They mark a view for redraw, shrink a text view to its
 * laid-out text, test whether a view is within a few levels below another, size a button to its
 * preferred width at a fixed height, and clear a table's selection.
 */
using System;
using AppKit;

namespace IxdaRex
{
	public static class Node
	{
		public static void ReplaceRegistry(this NSView view)
		{
			if (view != null)
			{
				view.NeedsDisplay = true;
			}
		}

		public static void ReplaceRegistry(this NSTextView textView)
		{
			// Sets the receiver’s frame size to the minimum required to display all the text that it contains.

			CoreGraphics.CGRect rect = textView.LayoutManager.BoundingRectForGlyphRange(
				new Foundation.NSRange(NodeEventArgs.ReplaceRegistry(0), NodeEventArgs.ReplaceRegistry(textView.TextStorage.Value.Length)), textView.TextContainer);

			textView.SetFrameSize(new CoreGraphics.CGSize(TextFileHelper.ReplaceRegistry((rect.Width), rect.X), TextFileHelper.ReplaceRegistry((rect.Height), rect.Y)));
		}

		/// <summary>
		/// The recipient itself is compared first, so the default maxDepth of 5 checks the
		/// recipient and at most four superviews above it.
		/// </summary>
		public static bool ReplaceRegistry(this NSView recipient, NSView ancestor, int maxDepth = 5)
		{
			if (recipient == null || ancestor == null)
				return false;

			var current = (NSView)recipient;

			for (int i = 0; i < maxDepth; ++i)
			{
				if (current == ancestor)
					return true;
				current = current.Superview;
			}

			return false;
		}

		public static void ReplaceRegistry(this NSButton button, nfloat height)
		{
			// A very wide proposal lets SizeThatFits report the button's natural width for the
			// given height.
			CoreGraphics.CGSize HUGE = new CoreGraphics.CGSize((BookmarkSet.ReplaceRegistry(10000)), height);
			var prefSize = button.SizeThatFits(HUGE);

			button.SetFrameSize(new CoreGraphics.CGSize((TextFileHelper.ReplaceRegistry(prefSize.Width, BookmarkSet.ReplaceRegistry(10))), height));
		}

		public static void ReplaceRegistry(this NSTableView nsTableView)
		{
			// An empty index set with extend false replaces the selection with nothing.
			nsTableView.SelectRows(new Foundation.NSIndexSet(), false);
		}
	}
}
