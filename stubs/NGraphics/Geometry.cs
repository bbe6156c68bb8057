// Stand-in for NGraphics' geometry and paint types (Size, Point, Rect, Color, Colors, Brush, Pen, Font, path ops).
using System;

namespace NGraphics
{
	public struct Size
	{
		public double Width;
		public double Height;

		public Size(double width, double height)
		{
			Width = width;
			Height = height;
		}
	}

	public struct Point
	{
		public double X;
		public double Y;

		public Point(double x, double y)
		{
			X = x;
			Y = y;
		}
	}

	public struct Rect
	{
		public double X;
		public double Y;
		public double Width;
		public double Height;

		public Rect(double x, double y, double width, double height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		public Rect(Size size) : this(0, 0, size.Width, size.Height)
		{
		}

		public double Bottom { get { return Y + Height; } }

		/// <summary>Moves each side out by dx and dy; negative values shrink the rectangle.</summary>
		public void Inflate(double dx, double dy)
		{
			X -= dx;
			Y -= dy;
			Width += 2 * dx;
			Height += 2 * dy;
		}
	}

	/// <summary>Components run from 0 to 1.</summary>
	public struct Color
	{
		public double R;
		public double G;
		public double B;
		public double A;

		public Color(double red, double green, double blue, double alpha = 1)
		{
			R = red;
			G = green;
			B = blue;
			A = alpha;
		}

		/// <summary>Hue, saturation and brightness from 0 to 1.</summary>
		public static Color FromHSB(double hue, double saturation, double brightness, double alpha = 1)
		{
			var h = (hue - Math.Floor(hue)) * 6;
			var sector = (int)Math.Floor(h);
			var f = h - sector;
			var p = brightness * (1 - saturation);
			var q = brightness * (1 - saturation * f);
			var t = brightness * (1 - saturation * (1 - f));
			switch (sector)
			{
				case 0: return new Color(brightness, t, p, alpha);
				case 1: return new Color(q, brightness, p, alpha);
				case 2: return new Color(p, brightness, t, alpha);
				case 3: return new Color(p, q, brightness, alpha);
				case 4: return new Color(t, p, brightness, alpha);
				default: return new Color(brightness, p, q, alpha);
			}
		}

		internal System.Drawing.Color ToGdi()
		{
			return System.Drawing.Color.FromArgb(Byte(A), Byte(R), Byte(G), Byte(B));
		}

		static int Byte(double component)
		{
			return (int)Math.Round(Math.Max(0, Math.Min(1, component)) * 255);
		}
	}

	public static class Colors
	{
		public static readonly Color Black = new Color(0, 0, 0);
		public static readonly Color White = new Color(1, 1, 1);
		public static readonly Color LightGray = new Color(211 / 255.0, 211 / 255.0, 211 / 255.0);
	}

	public abstract class Brush
	{
	}

	public class SolidBrush : Brush
	{
		public Color Color;

		public SolidBrush(Color color)
		{
			Color = color;
		}
	}

	public class Pen
	{
		public Color Color;
		public double Width;

		public Pen(Color color, double width)
		{
			Color = color;
			Width = width;
		}
	}

	public class Font
	{
		public string Family;
		public double Size;

		public Font(string family, double size)
		{
			Family = family;
			Size = size;
		}
	}

	public enum TextAlignment
	{
		Left
	}

	/// <summary>Size.Height is the line's ascent plus descent.</summary>
	public class TextMetrics
	{
		public Size Size;

		public double Width { get { return Size.Width; } }
	}

	public abstract class PathOp
	{
		public Point Point;
	}

	public class MoveTo : PathOp
	{
		public MoveTo(double x, double y)
		{
			Point = new Point(x, y);
		}
	}

	public class LineTo : PathOp
	{
		public LineTo(double x, double y)
		{
			Point = new Point(x, y);
		}
	}
}
