// Stand-in for LiteHtmlSharp.CoreGraphics (CGContainer, ImageHolder): the container of the Mac views.
using System;
using CoreGraphics;

namespace LiteHtmlSharp.CoreGraphics
{
	public class ImageHolder
	{
		public CGImage Image { get; set; }
		public CGSize Size { get; set; }
	}

	public class CGContainer : Container
	{
		public Func<string, ImageHolder> LoadImageCallback { get; set; }
		public CGSize ContextSize { get; set; }
		public string DefaultFontName { get; set; } = "Helvetica";
		public int DefaultFontSize { get; set; } = 12;
		public web_color DefaultFontColor { get; set; } = new web_color { alpha = 255 };

		/// <summary>Raised when the laid-out document's size is known.</summary>
		public event Action<CGSize> DocumentSizeKnown;
	}
}
