// Stand-in for NGraphics' canvas interfaces (ICanvas, IImageCanvas, IImage) and the CanvasEx helpers.
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.IO;

namespace NGraphics
{
	public interface ICanvas
	{
		void SaveState();
		void RestoreState();
		/// <summary>Applies the matrix before the current transform, as in local coordinates.</summary>
		void Transform(Matrix matrix);
		/// <summary>The text's baseline lies on frame.Y.</summary>
		void DrawText(string text, Rect frame, Font font, TextAlignment alignment, Pen pen, Brush brush);
		TextMetrics MeasureText(string text, Font font);
		void DrawPath(IEnumerable<PathOp> ops, Pen pen, Brush brush);
		void DrawRectangle(Rect frame, Pen pen, Brush brush);
		void DrawEllipse(Rect frame, Pen pen, Brush brush);
	}

	public interface IImage
	{
		void SaveAsPng(Stream stream);
	}

	public interface IImageCanvas : ICanvas
	{
		IImage GetImage();
	}

	public static class CanvasEx
	{
		public static void Translate(this ICanvas canvas, double dx, double dy)
		{
			var m = new Matrix();
			m.Translate((float)dx, (float)dy);
			canvas.Transform(m);
		}

		public static void Scale(this ICanvas canvas, double sx, double sy)
		{
			var m = new Matrix();
			m.Scale((float)sx, (float)sy);
			canvas.Transform(m);
		}

		public static void Scale(this ICanvas canvas, double scale)
		{
			canvas.Scale(scale, scale);
		}

		/// <summary>Turns by the angle in degrees.</summary>
		public static void Rotate(this ICanvas canvas, double angle)
		{
			var m = new Matrix();
			m.Rotate((float)angle);
			canvas.Transform(m);
		}

		/// <summary>The text's baseline lies on point.Y.</summary>
		public static void DrawText(this ICanvas canvas, string text, Point point, Font font, Brush brush)
		{
			canvas.DrawText(text, new Rect(point.X, point.Y, 0, 0), font, TextAlignment.Left, null, brush);
		}

		public static void DrawLine(this ICanvas canvas, double x1, double y1, double x2, double y2, Color color, double width)
		{
			canvas.DrawPath(new PathOp[] { new MoveTo(x1, y1), new LineTo(x2, y2) }, new Pen(color, width), null);
		}

		public static void DrawRectangle(this ICanvas canvas, Rect frame, Pen pen, Brush brush)
		{
			canvas.DrawRectangle(frame, pen, brush);
		}

		public static void FillRectangle(this ICanvas canvas, Rect frame, Brush brush)
		{
			canvas.DrawRectangle(frame, null, brush);
		}

		public static void FillRectangle(this ICanvas canvas, Rect frame, Color color)
		{
			canvas.DrawRectangle(frame, null, new SolidBrush(color));
		}

		public static void FillRectangle(this ICanvas canvas, double x, double y, double width, double height, Color color)
		{
			canvas.DrawRectangle(new Rect(x, y, width, height), null, new SolidBrush(color));
		}

		public static void StrokeRectangle(this ICanvas canvas, Rect frame, Color color, double width)
		{
			canvas.DrawRectangle(frame, new Pen(color, width), null);
		}

		public static void DrawRectangle(this ICanvas canvas, double x, double y, double width, double height, Pen pen, Brush brush)
		{
			canvas.DrawRectangle(new Rect(x, y, width, height), pen, brush);
		}

		public static void DrawEllipse(this ICanvas canvas, double x, double y, double width, double height, Pen pen, Brush brush)
		{
			canvas.DrawEllipse(new Rect(x, y, width, height), pen, brush);
		}
	}
}
