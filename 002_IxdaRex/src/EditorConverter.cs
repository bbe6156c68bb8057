/*
 * Table header cell that draws its normal header, then a second string at the frame's right edge.
 * Setting OrderAssistant marks the cell dirty only when the value really changes. When drawn,
 * non-empty text is first passed through AspectSet.OrderAssistant, then centred vertically.
 */
using System;
using Foundation;
using CoreGraphics;
using AppKit;

namespace IxdaRex
{
	public sealed class EditorConverter : NSTableHeaderCell
	{
		public EditorConverter (IntPtr handle) : base (handle)
		{
		}

		public EditorConverter ()
		{
			StringValue = string.Empty;
		}

		string rightText = string.Empty;

		public string OrderAssistant {
			get {
				return rightText;
			}
			set {
				if(rightText != value) {
					rightText = value;
					MarkDirty ();
				}
			}
		}

		public override void DrawWithFrame (CGRect cellFrame, NSView inView)
		{
			base.DrawWithFrame (cellFrame, inView);
			var text = OrderAssistant;
			if(text != string.Empty)
				text = AspectSet.OrderAssistant (text, PluginSet.OrderAssistant (2169));
			var displayText = text;
			var attributes = new NSStringAttributes ();
			attributes.Font = this.Font;
			attributes.ForegroundColor = this.TextColor;
			attributes.ParagraphStyle = new NSMutableParagraphStyle {
				Alignment = NSTextAlignment.Center
			};
			var attributedText = new NSAttributedString (displayText, attributes);

			var textSize = attributedText.Size;
			var textRect = new CGRect (
				                 cellFrame.Right - textSize.Width,
				                 cellFrame.Y,
				                 textSize.Width,
				                 cellFrame.Height
			                 );
			// Half the vertical slack serves as both top offset and right margin. With height 20
			// and text height 14, the inset is 3, so the text moves down 3 and left 3.
			nfloat inset = (textRect.Height - textSize.Height) / 2f;

			textRect.Y = textRect.Y + inset;
			textRect.X = textRect.X - inset;
			attributedText.DrawString (textRect);
		}
	}
}
