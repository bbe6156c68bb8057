using AppKit;
using CoreGraphics;
using Foundation;
using System;

namespace IxdaRex
{
	/// <summary>
	/// A text area with pre defined properties
	/// </summary>
	public sealed class ToolboxEventArgs : NSView
	{
		public ToolboxEventArgs()
		{
		}

		public ToolboxEventArgs(string text)
		{
			Text = text;
			// Sizing runs only when built with text; the parameterless constructor leaves the
			// frame unchanged.
			UpdateSize();
		}

		NSAttributedString innernsattributedstring;
		/// <summary>
		/// Gets or sets the <see cref="T:IxdaRex.ToolboxEventArgs"/>
		/// attributed text
		/// </summary>
		/// <value>The attributed text.</value>
		public NSAttributedString AttributedText
		{
			get
			{
				return innernsattributedstring;
			}
			set
			{
				innernsattributedstring = value;
				SetNeedsDisplayInRect(Bounds);
			}
		}

		/// <summary>
		/// Gets or sets the text.
		/// </summary>
		/// <value>The text.</value>
		public string Text
		{
			get
			{
				// Throws if no text has been set, since the backing string starts as null.
				return innernsattributedstring.ToString();
			}
			set
			{
				AttributedText = new NSAttributedString(value);
			}
		}

		/// <summary>
		/// Sets the color of the text.
		/// </summary>
		/// <value>The color of the text.</value>
		public NSColor TextColor
		{
			set
			{
				// Copies the current text and recolours every character; set the text first, or
				// this fails on null.
				var text = new NSMutableAttributedString(innernsattributedstring);
				text.SetTextColor(value);
				AttributedText = text;
			}
		}

		NSColor innernscolor = NSColor.Clear;
		/// <summary>
		/// Gets or sets the background color.
		/// </summary>
		/// <value>The color of the background.</value>
		public NSColor BackgroundColor
		{
			get
			{
				return innernscolor;
			}
			set
			{
				innernscolor = value;
				// Changing colours redraws but does not resize; call UpdateSize after changing the
				// text or padding.
				SetNeedsDisplayInRect(Bounds);
			}
		}

		public nfloat VerticalPadding { get; set; }

		public nfloat HorizontalPadding { get; set; }


		/// <summary>
		/// Gets the size of the fitting.
		/// </summary>
		/// <value>The size of the fitting.</value>
		public override CGSize FittingSize => innernsattributedstring.GetTextSize();


		/// <summary>
		/// Resizes the view to fit the text and its padding.
		/// </summary>
		public void UpdateSize()
		{
			var fittingSize = FittingSize;
			// Padding is applied on both sides; e.g. text 100 by 20 with padding 8 and 4 gives a
			// frame of 116 by 28.
			SetFrameSize(new CGSize(
				fittingSize.Width + HorizontalPadding * 2,
				fittingSize.Height + VerticalPadding * 2));
		}

		///<inheritdoc/>
		public override void DrawRect(CGRect dirtyRect)
		{
			var context = NSGraphicsContext.CurrentContext.GraphicsPort;

			context.SetFillColor(innernscolor.CGColor);
			// Fills the whole bounds, padding included, before the text is drawn inside the inset
			// rectangle.
			context.FillRect(Bounds);

			innernsattributedstring.DrawInRect(
				Bounds.Inset(HorizontalPadding, VerticalPadding));
		}
	}
}
