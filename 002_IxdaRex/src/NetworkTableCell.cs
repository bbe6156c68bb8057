/*
 * Shifts the cell's drawing rectangle right by 50 and narrows it by 50. A base rect at x 0, width
 * 200 becomes x 50, width 150.
 */
using AppKit;
using CoreGraphics;

namespace IxdaRex
{
	public sealed class NetworkTableCell : NSTextFieldCell
	{
		public NetworkTableCell ()
		{
		}
		public override CGRect DrawingRectForBounds (CGRect rect)
		{
			float offset = 50;
			var r = base.DrawingRectForBounds (rect);
			var x = r.X + ((offset));
			r = new CGRect (x, r.Y, r.Width - offset, r.Height);
			return r;
		}
	}
}
