// Stand-in for NGraphics' CGContextCanvas: a canvas on a CoreGraphics context of the Apple stand-in, which draws nothing.
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using CoreGraphics;

namespace NGraphics
{
	public class CGContextCanvas : ICanvas
	{
		readonly CGContext context;

		public CGContextCanvas(CGContext context)
		{
			this.context = context;
		}

		public void SaveState()
		{
			context.SaveState();
		}

		public void RestoreState()
		{
			context.RestoreState();
		}

		public void Transform(Matrix matrix)
		{
			var m = matrix.Elements;
			context.ConcatCTM(new CGAffineTransform(m[0], m[1], m[2], m[3], m[4], m[5]));
		}

		/// <summary>Measured as on an image canvas, so layout matches the exported images.</summary>
		public TextMetrics MeasureText(string text, Font font)
		{
			return ImageCanvas.Measure(text, font);
		}

		// The host context draws nothing, so the drawing calls end here.
		public void DrawText(string text, Rect frame, Font font, TextAlignment alignment, Pen pen, Brush brush)
		{
		}

		public void DrawPath(IEnumerable<PathOp> ops, Pen pen, Brush brush)
		{
		}

		public void DrawRectangle(Rect frame, Pen pen, Brush brush)
		{
		}

		public void DrawEllipse(Rect frame, Pen pen, Brush brush)
		{
		}
	}
}
