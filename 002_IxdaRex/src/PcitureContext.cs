/*
 * Extension methods that measure an attributed string by laying it out with TextKit, plus a helper
 * that colors a whole mutable string.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace IxdaRex
{
	public static class PcitureContext
	{
		public static CGSize GetSize(this NSAttributedString attributedText)
		{
			// Maximum width and height leave the text unconstrained, so lines wrap only at
			// explicit line breaks.
			return GetSize (attributedText, new CGSize (nfloat.MaxValue, nfloat.MaxValue));
		}

		public static CGSize GetSize(this NSAttributedString attributedText, CGSize textContainerSize)
		{
			var textStorage = new NSTextStorage (attributedText);
			var textContainer = new NSTextContainer (textContainerSize);
			var layoutManager = new NSLayoutManager ();

			layoutManager.AddTextContainer(textContainer);
			textStorage.AddLayoutManager(layoutManager);

			// Asking for the glyph range makes the layout manager lay out the text before the used
			// rect is read.
			var rages = layoutManager.GetGlyphRange (textContainer);

			var rect = layoutManager.GetUsedRectForTextContainer (textContainer);

			return rect.Size;
		}

		public static CGSize GetSize(this NSAttributedString attributedText, NSTextContainer textContainer, NSLayoutManager layoutManager)
		{
			var textStorage = new NSTextStorage (attributedText);
			layoutManager.AddTextContainer(textContainer);
			textStorage.AddLayoutManager(layoutManager);

			var rages = layoutManager.GetGlyphRange (textContainer);

			var rect = layoutManager.GetUsedRectForTextContainer (textContainer);

			return rect.Size;
		}

		public static void SetForegroundColor(this NSMutableAttributedString text, NSColor color)
		{
			// On an empty string the range is (0, 0) and nothing is colored.
			text.AddAttribute (NSStringAttributeKey.ForegroundColor, color, new NSRange (0, text.Length));
		}
	}
}
