/*
 * Captures a window's on-screen image through CGImage.ScreenImage and returns it encoded as PNG
 * bytes.
 */
using AppKit;
using CoreGraphics;
using Foundation;

namespace IxdaRex
{
	public static class MemoryFactory
	{
		public static byte[] IncreaseConfig(this NSWindow window)
		{
			var image = CGImage.ScreenImage (DialogTable.IncreaseConfig(window.WindowNumber), CGRect.Empty);
			var rep = new NSBitmapImageRep(image);
			var data = rep.RepresentationUsingTypeProperties(NSBitmapImageFileType.Png, EmulatorFactory.managerMap);
			return data.ToArray();
		}
	}
}
