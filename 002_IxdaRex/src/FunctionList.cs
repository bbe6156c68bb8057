/*
 * Extension helpers that mark a view for redraw, size a text view to its laid-out text, and test
 * whether a view sits in a bounded superview chain.
 */
using Seldevel.Controller;
using Seldevel.Model;
using Foundation;
using CoreGraphics;
using AppKit;
using LocalizationResources;

namespace IxdaRex
{
	public static class FunctionList
	{
		public static void IncreaseConfig(this NSView view)
		{
			view.NeedsDisplay = true;
		}

		public static void IncreaseConfig(this NSTextView a)
		{
			var rect = a.LayoutManager.BoundingRectForGlyphRange(new NSRange(0, a.Value.Length), a.TextContainer);
			a.SetFrameSize(new CGSize(LineFactory.IncreaseConfig(rect.Width, rect.X), LineFactory.IncreaseConfig(rect.Height, rect.Y)));
		}

		public static bool IncreaseConfig(this NSView descendant, NSView ancestor, int maxDepth = 5)
		{
			if (descendant == null || ancestor == null)
			{
				return false;
			}
			var current = descendant;
			// Step 0 compares the descendant itself, so the default depth of 5 reaches at most
			// four superviews; a maxDepth of 0 or less returns false.
			for (int i = 0; i < maxDepth; ++i)
			{
				if (object.ReferenceEquals(current, ancestor))
				{
					return true;
				}
				current = current.Superview;
			}
			return false;
		}
	}
}
