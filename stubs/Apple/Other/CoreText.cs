// Stand-in for Apple's CoreText (CTFont, CTStringAttributes, CTLine) as Xamarin.Mac binds it
// (host; draws nothing). With no font files here, a font's metrics are the usual proportions of
// a sans-serif face at its size; a line draws nothing.
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace CoreText
{
	public enum CTBaselineClass { }

	public enum CTTextAlignment { }

	public class CTFont
	{
		public CTFont (string name, nfloat size)
		{
			Name = name;
			Size = size;
		}

		internal string Name { get; }
		public nfloat Size { get; }

		public nfloat AscentMetric => Size * 0.77f;
		public nfloat DescentMetric => Size * 0.23f;
		public nfloat CapHeightMetric => Size * 0.72f;
		public nfloat XHeightMetric => Size * 0.52f;
		public CGRect BoundingBox => new CGRect (0, -DescentMetric, Size, Size * 1.2f);
	}

	// As on the host, CoreText text takes the same attribute keys as AppKit's for font and colour.
	public class CTStringAttributes
	{
		public CTFont Font { get; set; }
		public CGColor ForegroundColor { get; set; }

		internal NSDictionary Dictionary {
			get {
				var dictionary = new NSMutableDictionary ();
				if (Font != null)
					dictionary [NSStringAttributeKey.Font] = NSFont.FromFontName (Font.Name, Font.Size);
				if (ForegroundColor != null)
					dictionary [NSStringAttributeKey.ForegroundColor] = NSColor.FromCGColor (ForegroundColor);
				return dictionary;
			}
		}
	}

	public class CTLine : IDisposable
	{
		public CTLine (NSAttributedString value) { }

		public void Draw (CGContext context) { }

		public void Dispose () { }
	}
}
