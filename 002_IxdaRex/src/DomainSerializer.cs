/*
 * A base button that stores a text colour and applies it as the foreground colour across the whole
 * attributed title. It reapplies the colour whenever the title text or the colour changes.
 */
using AppKit;
using Foundation;
using LiteHtmlSharp;

namespace IxdaRex
{
	public abstract class DomainSerializer : NSButton
	{
		private web_color textColor;

		protected DomainSerializer() : base()
		{
		}

		public string EnableFunction
		{
			get => Title;
			set
			{
				// Null becomes empty text, and the stored colour is applied again to the new
				// title.
				Title = value ?? string.Empty;
				ApplyTextColor();
			}
		}

		public void SetTextColor(web_color color)
		{
			textColor = color;
			ApplyTextColor();
		}

		private void ApplyTextColor()
		{
			NSColor color = NSColor.FromRgba(textColor.red, textColor.green, textColor.blue, textColor.alpha);
			NSMutableAttributedString title = new NSMutableAttributedString(AttributedTitle);
			NSRange range = new NSRange(0, title.Length);
			title.AddAttribute(NSStringAttributeKey.ForegroundColor, color, range);
			AttributedTitle = title;
		}
	}
}
