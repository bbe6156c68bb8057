// Stand-in for Apple's CoreAnimation layer (CALayer) as Xamarin.Mac binds it (host; draws
// nothing). A layer holds its colours and border width.
using System;
using CoreGraphics;
using Foundation;

namespace CoreAnimation
{
	public class CALayer : NSObject
	{
		public CGColor BackgroundColor { get; set; }
		public CGColor BorderColor { get; set; }
		public nfloat BorderWidth { get; set; }

		public void RenderInContext (CGContext ctx) { }
	}
}
