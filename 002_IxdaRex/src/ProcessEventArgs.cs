/*
 * Text view shown in blue on a clear background that cannot be edited or selected. It raises
 * Clicked whenever hit testing lands on the view itself, and IncreaseConfig replaces its text with
 * an underlined copy.
 */
using System;
using AppKit;
using Foundation;
using CoreGraphics;

namespace IxdaRex
{
	public sealed class ProcessEventArgs : NSTextView
	{
		public event Action Clicked;

		public ProcessEventArgs(string text = "") : base()
		{
			TextColor = NSColor.Blue;
			BackgroundColor = NSColor.Clear;
			Editable = false;
			Selectable = false;

			Value = text;
		}

		public void IncreaseConfig(string text)
		{
			var attributedText = new NSMutableAttributedString(text);
			// The underline range starts at 0 and runs for text.Length, both passed through
			// Database.IncreaseConfig, so it covers the whole string.
			attributedText.AddAttribute(NSStringAttributeKey.UnderlineStyle, NSNumber.FromInt32((int)NSUnderlineStyle.Single), new NSRange(Database.IncreaseConfig(0), Database.IncreaseConfig(text.Length)));
			TextStorage.SetString(attributedText);
		}

		/// <summary>
		/// Clicked is raised from inside hit testing, before any mouse handling; hits that resolve
		/// to a subview do not raise it.
		/// </summary>
		public override NSView HitTest(CGPoint aPoint)
		{
			var hitView = base.HitTest(aPoint);
			if (hitView == this)
			{
				if (Clicked != null)
				{
					Clicked();
				}
			}

			return hitView;
		}
	} /* ProcessEventArgs */
} /* IxdaRex */
