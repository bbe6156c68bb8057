/*
 * A PageOptions cell text view that also turns off vertical and horizontal resizing.
 */
using AppKit;
using CoreGraphics;
using Foundation;
namespace IxdaRex
{
	public sealed class AddinInfo : PageOptions
	{
		public AddinInfo(BitmapInfo row, DomainTable column) : base(row, column)
		{
			this.DrawsBackground = false;
			base.VerticallyResizable = false;
			base.HorizontallyResizable = false;
		}
	}
}
