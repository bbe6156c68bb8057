// Stand-in for NGraphics' image canvases (ApplePlatform, Platforms.Current): draws into a System.Drawing bitmap, saved as PNG.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace NGraphics
{
	public static class Platforms
	{
		public static readonly ApplePlatform Current = new ApplePlatform();
	}

	public class ApplePlatform
	{
		/// <summary>The bitmap is size times scale pixels; a canvas unit is scale pixels.</summary>
		public IImageCanvas CreateImageCanvas(Size size, double scale, bool transparency)
		{
			return new ImageCanvas(size, scale, transparency);
		}
	}

	class ImageCanvas : IImageCanvas, IImage
	{
		readonly Bitmap bitmap;
		readonly Graphics graphics;
		readonly Stack<GraphicsState> states = new Stack<GraphicsState>();

		public ImageCanvas(Size size, double scale, bool transparency)
		{
			bitmap = new Bitmap(Math.Max(1, (int)Math.Ceiling(size.Width * scale)), Math.Max(1, (int)Math.Ceiling(size.Height * scale)), PixelFormat.Format32bppArgb);
			graphics = Graphics.FromImage(bitmap);
			graphics.SmoothingMode = SmoothingMode.AntiAlias;
			graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
			graphics.ScaleTransform((float)scale, (float)scale);
			if (!transparency)
				graphics.Clear(System.Drawing.Color.White);
		}

		public IImage GetImage()
		{
			graphics.Flush();
			return this;
		}

		public void SaveAsPng(Stream stream)
		{
			bitmap.Save(stream, ImageFormat.Png);
		}

		public void SaveState()
		{
			states.Push(graphics.Save());
		}

		public void RestoreState()
		{
			graphics.Restore(states.Pop());
		}

		public void Transform(Matrix matrix)
		{
			graphics.MultiplyTransform(matrix, MatrixOrder.Prepend);
		}

		public void DrawText(string text, Rect frame, Font font, TextAlignment alignment, Pen pen, Brush brush)
		{
			using (var gdiFont = ToGdi(font))
			using (var gdiBrush = ToGdi(brush ?? new SolidBrush(pen.Color)))
				graphics.DrawString(text, gdiFont, gdiBrush, (float)frame.X, (float)(frame.Y - Ascent(gdiFont)), StringFormat.GenericTypographic);
		}

		public TextMetrics MeasureText(string text, Font font)
		{
			return Measure(text, font);
		}

		public void DrawPath(IEnumerable<PathOp> ops, Pen pen, Brush brush)
		{
			using (var path = new GraphicsPath())
			{
				var current = new PointF();
				foreach (var op in ops)
				{
					var p = new PointF((float)op.Point.X, (float)op.Point.Y);
					if (op is MoveTo)
						path.StartFigure();
					else
						path.AddLine(current, p);
					current = p;
				}
				Paint(path, pen, brush);
			}
		}

		public void DrawRectangle(Rect frame, Pen pen, Brush brush)
		{
			using (var path = new GraphicsPath())
			{
				path.AddRectangle(new RectangleF((float)frame.X, (float)frame.Y, (float)frame.Width, (float)frame.Height));
				Paint(path, pen, brush);
			}
		}

		public void DrawEllipse(Rect frame, Pen pen, Brush brush)
		{
			using (var path = new GraphicsPath())
			{
				path.AddEllipse(new RectangleF((float)frame.X, (float)frame.Y, (float)frame.Width, (float)frame.Height));
				Paint(path, pen, brush);
			}
		}

		void Paint(GraphicsPath path, Pen pen, Brush brush)
		{
			if (brush != null)
				using (var gdiBrush = ToGdi(brush))
					graphics.FillPath(gdiBrush, path);
			if (pen != null)
				using (var gdiPen = new System.Drawing.Pen(pen.Color.ToGdi(), (float)pen.Width))
					graphics.DrawPath(gdiPen, path);
		}

		static readonly Graphics measuring = Graphics.FromImage(new Bitmap(1, 1));

		/// <summary>Measures as drawn on a canvas of scale 1; CGContextCanvas measures here too.</summary>
		internal static TextMetrics Measure(string text, Font font)
		{
			using (var gdiFont = ToGdi(font))
			{
				SizeF size;
				lock (measuring)
					size = measuring.MeasureString(text, gdiFont, PointF.Empty, StringFormat.GenericTypographic);
				var family = gdiFont.FontFamily;
				var lineHeight = gdiFont.Size * (family.GetCellAscent(gdiFont.Style) + family.GetCellDescent(gdiFont.Style)) / family.GetEmHeight(gdiFont.Style);
				return new TextMetrics { Size = new Size(size.Width, lineHeight) };
			}
		}

		static float Ascent(System.Drawing.Font font)
		{
			var family = font.FontFamily;
			return font.Size * family.GetCellAscent(font.Style) / family.GetEmHeight(font.Style);
		}

		static System.Drawing.Font ToGdi(Font font)
		{
			return new System.Drawing.Font(font.Family, (float)font.Size, GraphicsUnit.Pixel);
		}

		static System.Drawing.Brush ToGdi(Brush brush)
		{
			return new System.Drawing.SolidBrush(((SolidBrush)brush).Color.ToGdi());
		}
	}
}
