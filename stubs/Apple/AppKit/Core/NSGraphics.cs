// Stand-in for Apple's AppKit framework (the host; draws nothing): graphics contexts, colours,
// fonts, images, bitmaps, paths, cursors and screens. Images know their size (decoded through
// System.Drawing); a bitmap encodes to PNG at its size, blank since nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public class NSGraphicsContext : NSObject
	{
		[ThreadStatic] static NSGraphicsContext current;
		[ThreadStatic] static Stack<NSGraphicsContext> saved;

		NSGraphicsContext () { }

		// The current context of the calling thread: null outside drawing, as on the host.
		public static NSGraphicsContext CurrentContext {
			get => current;
			set => current = value;
		}

		public static NSGraphicsContext FromBitmap (NSBitmapImageRep bitmapRep) => new NSGraphicsContext ();

		public static void GlobalSaveGraphicsState () => (saved ?? (saved = new Stack<NSGraphicsContext> ())).Push (current);

		public static void GlobalRestoreGraphicsState () => current = saved.Pop ();

		public CGContext GraphicsPort { get; } = new CGContext ();
	}

	public interface INSPasteboardWriting
	{
	}

	public class NSColor : NSObject
	{
		readonly nfloat r, g, b, a;

		NSColor (nfloat r, nfloat g, nfloat b, nfloat a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static NSColor FromRgba (nfloat red, nfloat green, nfloat blue, nfloat alpha) => new NSColor (red, green, blue, alpha);

		public static NSColor FromRgba (int red, int green, int blue, int alpha) => FromRgba (red / 255f, green / 255f, blue / 255f, alpha / 255f);

		public static NSColor FromRgb (nfloat red, nfloat green, nfloat blue) => FromRgba (red, green, blue, 1);

		public static NSColor FromRgb (int red, int green, int blue) => FromRgba (red, green, blue, 255);

		static NSColor FromWhite (nfloat white, nfloat alpha) => FromRgba (white, white, white, alpha);

		public static NSColor FromHsba (nfloat hue, nfloat saturation, nfloat brightness, nfloat alpha)
		{
			// HSV to RGB.
			var h = ((double) hue - Math.Floor (hue)) * 6;
			var c = brightness * saturation;
			var x = c * (1 - Math.Abs (h % 2 - 1));
			var m = brightness - c;
			double r1 = 0, g1 = 0, b1 = 0;
			switch ((int) h) {
			case 0: r1 = c; g1 = x; break;
			case 1: r1 = x; g1 = c; break;
			case 2: g1 = c; b1 = x; break;
			case 3: g1 = x; b1 = c; break;
			case 4: r1 = x; b1 = c; break;
			default: r1 = c; b1 = x; break;
			}
			return FromRgba ((nfloat) (r1 + m), (nfloat) (g1 + m), (nfloat) (b1 + m), alpha);
		}

		public static NSColor FromDeviceHsba (nfloat hue, nfloat saturation, nfloat brightness, nfloat alpha) => FromHsba (hue, saturation, brightness, alpha);

		public static NSColor FromCGColor (CGColor cgColor)
		{
			var c = cgColor.Components;
			return FromRgba (c [0], c [1], c [2], c [3]);
		}

		public static NSColor Clear => FromRgba (0, 0, 0, 0);
		public static NSColor White => FromWhite (1, 1);
		public static NSColor Black => FromWhite (0, 1);
		public static NSColor Gray => FromWhite (0.5f, 1);
		public static NSColor LightGray => FromWhite (2 / 3f, 1);
		public static NSColor Red => FromRgb (1, 0, 0);
		public static NSColor Blue => FromRgb (0, 0, 1);

		// System colours: the host's light appearance.
		public static NSColor Text => Black;
		public static NSColor ControlText => Black;
		public static NSColor DisabledControlText => FromWhite (0, 0.25f);
		public static NSColor TextBackground => White;
		public static NSColor ControlBackground => White;
		public static NSColor WindowBackground => FromWhite (0.93f, 1);
		public static NSColor SelectedControl => FromRgb (0.7f, 0.84f, 1);
		public static NSColor SecondarySelectedControl => FromWhite (0.86f, 1);
		public static NSColor AlternateSelectedControl => FromRgb (0, 0.39f, 0.88f);
		public static NSColor AlternateSelectedControlText => White;
		public static NSColor SelectedMenuItem => AlternateSelectedControl;
		public static NSColor SelectedMenuItemText => White;

		public CGColor CGColor => new CGColor (r, g, b, a);

		public NSColor ColorWithAlphaComponent (nfloat alpha) => FromRgba (r, g, b, alpha);

		public void SetFill () { }
	}

	public static class NSFontWeight
	{
		public static nfloat UltraLight => -0.8f;
		public static nfloat Regular => 0;
	}

	public class NSFontDescriptor : NSObject
	{
		internal NSFontDescriptor (string name) { Name = name; }

		internal string Name { get; }

		public NSFontDescriptor FontDescriptorWithSymbolicTraits (NSFontSymbolicTraits symbolicTraits) => this;

		public NSFontDescriptor FontDescriptorByAddingAttributes (NSDictionary attributes) => this;
	}

	public class NSFont : NSObject
	{
		NSFont (string fontName, nfloat fontSize)
		{
			FontName = fontName;
			PointSize = fontSize > 0 ? fontSize : SystemFontSize;
		}

		public static nfloat SystemFontSize => 13;

		public static NSFont SystemFontOfSize (nfloat fontSize) => new NSFont (".AppleSystemUIFont", fontSize);

		public static NSFont BoldSystemFontOfSize (nfloat fontSize) => new NSFont (".AppleSystemUIFontBold", fontSize);

		public static NSFont MenuBarFontOfSize (nfloat fontSize) => new NSFont (".AppleMenuBarFont", fontSize);

		public static NSFont MonospacedDigitSystemFontOfSize (nfloat fontSize, nfloat weight) => new NSFont (".AppleSystemUIFontMonospacedNumbers", fontSize);

		public static NSFont FromFontName (string fontName, nfloat fontSize) => new NSFont (fontName, fontSize);

		public static NSFont FromDescription (NSFontDescriptor fontDescriptor, nfloat fontSize) => new NSFont (fontDescriptor.Name, fontSize);

		public string FontName { get; }

		public nfloat PointSize { get; }

		public nfloat CapHeight => PointSize * 0.7f;

		public NSFontDescriptor FontDescriptor => new NSFontDescriptor (FontName);
	}

	public class NSImage : NSObject, INSPasteboardWriting
	{
		public NSImage () { }

		// Fails as the host does when the data is no image.
		public NSImage (NSData data)
		{
			try {
				using (var stream = new MemoryStream (data.ToArray ()))
				using (var image = System.Drawing.Image.FromStream (stream))
					Size = new CGSize (image.Width, image.Height);
			} catch (ArgumentException) {
				throw new Exception ("Could not initialize an instance of the type 'AppKit.NSImage': the native 'initWithData:' method returned nil.");
			}
		}

		// Refers to the file (read for its size when there); a missing file gives an empty image.
		public NSImage (string fileName)
		{
			if (File.Exists (fileName))
				using (var image = System.Drawing.Image.FromFile (fileName))
					Size = new CGSize (image.Width, image.Height);
		}

		public static NSImage ImageNamed (NSImageName name) => new NSImage ();

		public virtual CGSize Size { get; set; }

		public virtual CGImage AsCGImage (ref CGRect proposedDestRect, NSGraphicsContext referenceContext, NSDictionary hints) =>
			new CGImage ((nint) (long) proposedDestRect.Width, (nint) (long) proposedDestRect.Height);
	}

	public class NSBitmapImageRep : NSObject
	{
		readonly nint width, height;

		public NSBitmapImageRep (CGImage cgImage)
		{
			width = cgImage.Width;
			height = cgImage.Height;
		}

		public NSBitmapImageRep (IntPtr planes, nint width, nint height, nint bps, nint spp, bool alpha, bool isPlanar, string colorSpaceName, NSBitmapFormat bitmapFormat, nint rBytes, nint pBits)
		{
			this.width = width;
			this.height = height;
		}

		// Encodes the bitmap (blank: nothing is drawn here) in the given format.
		public NSData RepresentationUsingTypeProperties (NSBitmapImageFileType storageType, NSDictionary properties)
		{
			using (var bitmap = new System.Drawing.Bitmap ((int) Math.Max (1, (long) width), (int) Math.Max (1, (long) height)))
			using (var stream = new MemoryStream ()) {
				bitmap.Save (stream, storageType == NSBitmapImageFileType.Png ? System.Drawing.Imaging.ImageFormat.Png : System.Drawing.Imaging.ImageFormat.Jpeg);
				return NSData.FromArray (stream.ToArray ());
			}
		}
	}

	public static class NSColorSpace
	{
		public static string DeviceRGB => "NSDeviceRGBColorSpace";
	}

	public class NSBezierPath : NSObject
	{
		public static NSBezierPath FromRoundedRect (CGRect rect, nfloat xRadius, nfloat yRadius) => new NSBezierPath ();

		public void Fill () { }
	}

	public class NSCursor : NSObject
	{
		NSCursor () { }

		public static NSCursor ArrowCursor { get; } = new NSCursor ();
		public static NSCursor PointingHandCursor { get; } = new NSCursor ();
		public static NSCursor ResizeLeftRightCursor { get; } = new NSCursor ();
		public static NSCursor ContextualMenuCursor { get; } = new NSCursor ();
		public static NSCursor ClosedHandCursor { get; } = new NSCursor ();

		public void Set () { }
	}

	// One screen of the host's usual size; the menu bar takes the top of it.
	public class NSScreen : NSObject
	{
		NSScreen () { }

		public static NSScreen MainScreen { get; } = new NSScreen ();

		public CGRect VisibleFrame => new CGRect (0, 0, 1440, 877);
	}
}
