// Stand-in for Apple's CoreGraphics geometry (CGPoint, CGSize, CGRect) as Xamarin.Mac binds it
// (host; draws nothing). Plain values with nfloat members.
using System;

namespace CoreGraphics
{
	public struct CGPoint : IEquatable<CGPoint>
	{
		public static readonly CGPoint Empty;

		public nfloat X { get; set; }
		public nfloat Y { get; set; }

		public CGPoint (nfloat x, nfloat y) { X = x; Y = y; }
		public CGPoint (double x, double y) : this ((nfloat) x, (nfloat) y) { }

		public static bool operator == (CGPoint a, CGPoint b) => a.Equals (b);
		public static bool operator != (CGPoint a, CGPoint b) => !a.Equals (b);
		public bool Equals (CGPoint other) => X == other.X && Y == other.Y;
		public override bool Equals (object obj) => obj is CGPoint other && Equals (other);
		public override int GetHashCode () => X.GetHashCode () ^ (Y.GetHashCode () << 1);
		public override string ToString () => $"{{X={X}, Y={Y}}}";
	}

	public struct CGSize : IEquatable<CGSize>
	{
		public static readonly CGSize Empty;

		public nfloat Width { get; set; }
		public nfloat Height { get; set; }

		public CGSize (nfloat width, nfloat height) { Width = width; Height = height; }
		public CGSize (double width, double height) : this ((nfloat) width, (nfloat) height) { }

		public static bool operator == (CGSize a, CGSize b) => a.Equals (b);
		public static bool operator != (CGSize a, CGSize b) => !a.Equals (b);
		public bool Equals (CGSize other) => Width == other.Width && Height == other.Height;
		public override bool Equals (object obj) => obj is CGSize other && Equals (other);
		public override int GetHashCode () => Width.GetHashCode () ^ (Height.GetHashCode () << 1);
		public override string ToString () => $"{{Width={Width}, Height={Height}}}";
	}

	public struct CGRect : IEquatable<CGRect>
	{
		public static readonly CGRect Empty;

		public nfloat X { get; set; }
		public nfloat Y { get; set; }
		public nfloat Width { get; set; }
		public nfloat Height { get; set; }

		public CGRect (nfloat x, nfloat y, nfloat width, nfloat height) { X = x; Y = y; Width = width; Height = height; }
		public CGRect (double x, double y, double width, double height) : this ((nfloat) x, (nfloat) y, (nfloat) width, (nfloat) height) { }
		public CGRect (CGPoint location, CGSize size) : this (location.X, location.Y, size.Width, size.Height) { }

		public CGPoint Location => new CGPoint (X, Y);
		public CGSize Size => new CGSize (Width, Height);

		public nfloat Left => X;
		public nfloat Top => Y;
		public nfloat Right => X + Width;
		public nfloat Bottom => Y + Height;

		public void Inflate (nfloat width, nfloat height)
		{
			X -= width;
			Y -= height;
			Width += width * 2;
			Height += height * 2;
		}

		public static bool operator == (CGRect a, CGRect b) => a.Equals (b);
		public static bool operator != (CGRect a, CGRect b) => !a.Equals (b);
		public bool Equals (CGRect other) => X == other.X && Y == other.Y && Width == other.Width && Height == other.Height;
		public override bool Equals (object obj) => obj is CGRect other && Equals (other);
		public override int GetHashCode () => X.GetHashCode () ^ (Y.GetHashCode () << 1) ^ (Width.GetHashCode () << 2) ^ (Height.GetHashCode () << 3);
		public override string ToString () => $"{{X={X}, Y={Y}, Width={Width}, Height={Height}}}";
	}

	public static class RectangleFExtensions
	{
		public static nfloat GetMidX (this CGRect self) => self.X + self.Width / 2;
		public static nfloat GetMidY (this CGRect self) => self.Y + self.Height / 2;

		public static CGRect Inset (this CGRect self, nfloat dx, nfloat dy)
			=> new CGRect (self.X + dx, self.Y + dy, self.Width - dx * 2, self.Height - dy * 2);
	}
}
