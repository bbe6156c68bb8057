// Stand-in for Apple's CoreGraphics colours and images (CGColor, CGImage) as Xamarin.Mac binds
// them (host; draws nothing). A colour holds its components; an image holds its size.
using System;

namespace CoreGraphics
{
	public class CGColor
	{
		public CGColor (nfloat red, nfloat green, nfloat blue) : this (red, green, blue, 1) { }

		public CGColor (nfloat red, nfloat green, nfloat blue, nfloat alpha)
		{
			Components = new [] { red, green, blue, alpha };
		}

		public nfloat [] Components { get; }
	}

	public class CGImage
	{
		internal CGImage (nint width, nint height)
		{
			Width = width;
			Height = height;
		}

		public nint Width { get; }
		public nint Height { get; }

		// There is no window server here to capture from, so no image is had (as when capture
		// is refused).
		public static CGImage ScreenImage (int windownumber, CGRect bounds) => null;
	}
}
