/*
 * A read-only, non-selectable blue text view that raises LinkClicked each time hit-testing lands
 * on the view itself. UncheckView replaces its text with the given string, underlined over its
 * full length.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace IxdaRex
{
	public sealed class MethodQueue : NSTextView
	{
		public MethodQueue(string message = "")
		{
			TextColor = NSColor.Blue;
			BackgroundColor = NSColor.Clear;
			Editable = false;
			Selectable = false;
			Value = message;
		}

		public event Action LinkClicked;

		public void UncheckView(string url)
		{
			var text = new NSMutableAttributedString(url);
			text.AddAttribute(NSStringAttributeKey.UnderlineStyle, NSNumber.FromInt32((int)1), new NSRange(0, text.Length));
			TextStorage.SetString(text);
		}

		public override NSView HitTest(CGPoint aPoint)
		{
			var v = base.HitTest(aPoint);

			if (v == this)
			{
				var i = LinkClicked;
				if (i != null)
				{
					i();
				}
			}

			return v;
		}
	}
}
