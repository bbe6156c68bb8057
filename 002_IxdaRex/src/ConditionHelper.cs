using CoreGraphics;
using System.Drawing;
using Foundation;
using System;
using AppKit;

namespace IxdaRex
{
	public static class ConditionHelper
	{
		/// <summary>
		/// Gets the size used by the text.
		/// </summary>
		/// <returns>The text size.</returns>
		/// <param name="s">S.</param>
		public static CoreGraphics.CGSize GetTextSize(this NSAttributedString s)
		{
			// An unbounded container lets the text lay out on its natural lines, so the result is
			// its full unwrapped size.
			return s.GetTextSize(new CGSize(
				nfloat.MaxValue, nfloat.MaxValue));
		}

		/// <summary>
		/// Gets the size used by the text.
		/// </summary>
		/// <returns>The text size.</returns>
		/// <param name="s">S.</param>
		/// <param name="containerSize">Container size.</param>
		public static CoreGraphics.CGSize GetTextSize(this NSAttributedString s, CGSize containerSize)
		{
			var textStorage = new NSTextStorage(s);
			var container = new NSTextContainer(containerSize);
			var layoutManager = new NSLayoutManager();

			// The container must be attached to the layout manager, and the manager to the
			// storage, before layout can run.
			layoutManager.AddTextContainer(container);
			textStorage.AddLayoutManager(layoutManager);
			// Asking for the glyph range forces layout, so the used rectangle read next is filled
			// in.
			NSRange range = layoutManager.GetGlyphRange(container);

			return layoutManager.GetUsedRectForTextContainer(container).Size;
		}

		/// <summary>
		/// Gets the size used by the text.
		/// </summary>
		/// <returns>The text size.</returns>
		/// <param name="s">S.</param>
		/// <param name="container">Text container.</param>
		/// <param name="layoutManager">Layout manager.</param>
		public static CoreGraphics.CGSize GetTextSize(this NSAttributedString s, NSTextContainer container, NSLayoutManager layoutManager)
		{
			var textStorage = new NSTextStorage(s);
			// The caller's container and manager are attached to new storage on each call, so
			// reuse them only where that is intended.
			layoutManager.AddTextContainer(container);
			textStorage.AddLayoutManager(layoutManager);
			NSRange range = layoutManager.GetGlyphRange(container);

			return layoutManager.GetUsedRectForTextContainer(container).Size;
		}

		/// <summary>
		/// Sets the color of the whole text.
		/// </summary>
		/// <param name="s">S.</param>
		/// <param name="color">Color.</param>
		public static void SetTextColor(this NSMutableAttributedString s, NSColor color)
		{
			// The range covers the whole string, so any earlier foreground colour is replaced; an
			// empty string changes nothing.
			s.AddAttribute(NSStringAttributeKey.ForegroundColor, color, new NSRange(0, s.Length));
		}
	}
}
