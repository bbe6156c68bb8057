using System;
using System.Diagnostics;
using AppKit;
using CoreGraphics;
using Foundation;

namespace IxdaRex
{
	/// <summary>
	/// A simple label control, which supports attributed strings (including images).
	/// </summary>
	public sealed class AssemblyToken : NSView
	{
		/// <summary>
		/// Null until Text or AttributedText is set; Text, TextColor, FittingSize and DrawRect all
		/// read it.
		/// </summary>
		NSAttributedString attributedText;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		nfloat verticalPadding;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		nfloat horizontalPadding;

		NSColor backgroundColor = NSColor.Clear;

		/// <summary>
		/// The vertical padding.
		/// </summary>
		public nfloat VerticalPadding
		{
			get { return verticalPadding; }
			set
			{
				verticalPadding = value;
			}
		}

		/// <summary>
		/// The horizontal padding.
		/// </summary>
		public nfloat HorizontalPadding
		{
			get { return horizontalPadding; }
			set
			{
				horizontalPadding = value;
			}
		}

		/// <summary>
		/// Gets the attributed text of the label.
		/// </summary>
		/// <value>The attributed text.</value>
		public NSAttributedString AttributedText
		{
			get { return attributedText; }
			set
			{
				attributedText = value;

				// The label redraws on its own, but its frame is never resized here; call
				// ResizeToFit after changing the text.
				NeedsToDraw(Bounds);
			}
		}

		/// <summary>
		/// Gets the text of the label.
		/// </summary>
		/// <value>The text.</value>
		public string Text
		{
			get { return attributedText.ToString(); }
			set 
			{
				AttributedText = new NSAttributedString(value);
			}
		}

		/// <summary>
		/// Sets the text color.
		/// </summary>
		/// <value>The text color.</value>
		public NSColor TextColor
		{
			set
			{
				var text = new NSMutableAttributedString(attributedText);
				text.AddAttribute(NSStringAttributeKey.ForegroundColor, value, new NSRange(0, text.Length));
				AttributedText = text;
			}
		}

		/// <summary>
		/// Gets or sets the color of the background.
		/// </summary>
		/// <value>The color of the background.</value>
		public NSColor BackgroundColor
		{
			get { return backgroundColor; }
			set
			{
				backgroundColor = value;

				NeedsToDraw(Bounds);
			}
		}

		public AssemblyToken() {}

		/// <summary>
		/// Initializes a new instance of the <see cref="AssemblyToken"/> class.
		/// </summary>
		/// <param name="text">Text.</param>
		public AssemblyToken(string text)
		{
			Text = text;
			ResizeToFit ();
		}

		/// <summary>
		/// Natural size of the text without padding; a default zero size is returned if measuring
		/// fails.
		/// </summary>
		public override CGSize FittingSize
		{
			get
			{
				var size = default (CGSize);
				try
				{
					size = attributedText.GetSize ();
				}
				catch (Exception exception)
				{
					ProcessSite.Instance.IncreaseConfig (exception);
				}
				return size;
			}
		}

		public void ResizeToFit()
		{
			var size = FittingSize;
			// Padding is added on both sides, for example text 100x20 with horizontal padding 8
			// and vertical padding 4 gives a 116x28 frame.
			SetFrameSize(new CGSize(size.Width + (HorizontalPadding * 2), size.Height + (VerticalPadding * 2)));
		}

		public override void DrawRect(CGRect dirtyRect)
		{
			try
			{
				// The background fills the whole bounds, and the text is drawn inside bounds inset
				// by the padding.
				var context = NSGraphicsContext.CurrentContext.GraphicsPort;
				context.SetFillColor(backgroundColor.CGColor);
				context.FillRect(Bounds);

				attributedText.DrawInRect(Bounds.Inset(HorizontalPadding, VerticalPadding));
			}
			catch (Exception exception)
			{
				ProcessSite.Instance.IncreaseConfig (exception);
			}
		}
	}
}
