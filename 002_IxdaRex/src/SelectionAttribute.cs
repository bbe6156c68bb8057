/*
 * Captures a window's current on-screen image through CGImage.ScreenImage, using an id built from
 * its window number, and returns it as PNG-encoded bytes.
 */
using AppKit;
using CoreGraphics;
using Foundation;

namespace IxdaRex
{
	public static class SelectionAttribute
	{
		public static byte[] ReplaceRegistry(this NSWindow window)
		{
			var image = CGImage.ScreenImage(DialogStack.ReplaceRegistry(window.WindowNumber), CGRect.Empty);
			var bitmap = new NSBitmapImageRep(image);
			var data = bitmap.RepresentationUsingTypeProperties(NSBitmapImageFileType.Png, PartitionCollection.addressHandle);

			return data.ToArray();
		}
	}
}
