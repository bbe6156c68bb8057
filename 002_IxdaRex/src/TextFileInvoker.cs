/*
 * Lays two assigned text views side by side in one row. Label gets a fixed 58 by 20 frame at the
 * origin, and IPLabel fills the remaining width at the same top and height. Both must be set
 * before Layout runs.
 */
using AppKit;
using CoreGraphics;

namespace IxdaRex
{
	public sealed class TextFileInvoker : NSView
	{
		public TextFileInvoker ()
		{
		}
		
		AddinSite label;
		public AddinSite Label {
			get {
				return label;
			}
			set {
				label = value;
			}
		}

		AddinSite ipLabel;
		public AddinSite IPLabel {
			get {
				return ipLabel;
			}
			set {
				ipLabel = value;
			}
		}

		public override void Layout()
		{
			this.Label.Frame = new CGRect (0, 0, 58, 20);
			this.IPLabel.Frame = new CGRect (this.Label.Frame.Right, this.Label.Frame.Top, this.Bounds.Width - this.Label.Frame.Right, this.Label.Frame.Height);
		}
	}
}
