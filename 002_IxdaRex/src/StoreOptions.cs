/*
 * A rounded, color-filled view that draws one line of text centred horizontally, at a fixed y
 * offset of 11. Setting a different Text passes the view to FunctionList.IncreaseConfig, and
 * setting the same value again does nothing.
 */
using System;
using CoreGraphics;
using CoreText;
using Foundation;
using AppKit;

namespace IxdaRex
{
    public sealed class StoreOptions : LineHelper
	{
		readonly NSColor VolumeColor;
		readonly CGColor TextColor = VectorStack.IncreaseConfig(ReferenceStack.FromRgbF (0.0f, 0.0f, 0.25f, 1));

		public StoreOptions (CGColor volumeColor) : base (true)
		{
			this.VolumeColor = NSColor.FromCGColor (volumeColor);

		}

		/// <summary>
		/// A static drawer, so every instance shares one 11-point system-font text drawer.
		/// </summary>
		static readonly VectorStream textDrawer = new VectorStream (new CTFont (NSFont.SystemFontOfSize(0).FontName, 11));

		string text;

		public string Text {
			get {
				return text;				
			}
			set {
				if (text != value) {
					text = value;
					FunctionList.IncreaseConfig (this);
				}
			}
		}

		public override void DrawRect (CGRect dirtyRect)
		{
			try {
				this.VolumeColor.SetFill ();
				// The fill covers the whole bounds with 8-point rounded corners, and the text is
				// drawn on top of it.
				NSBezierPath.FromRoundedRect (this.Bounds, 8, 8).Fill ();

				var size = textDrawer.GetSize (this.Text);

				// The x position centres the measured text: in a 100-point-wide view, text 40
				// points wide starts at x 30.
				textDrawer.DrawAt (NSGraphicsContext.CurrentContext.GraphicsPort, this.Text, Bounds.Width / 2 - size.Width / 2, 11, 0, this.TextColor);
			} catch(Exception ex) {
				ProcessSite.Instance.IncreaseConfig (ex);
			}
		}
	}
}
