using System;

using Jint.Native.Array;

using AppKit;
using Foundation;
using CoreGraphics;

using System.IO;
using LiteHtmlSharp;

namespace IxdaRex
{
	/// <summary>
	/// Image loader that reads images from the app bundle and keeps named image references.
	/// </summary>
	public sealed class NodeSet
		: PcitureHelper
	{
		public NodeSet ()
			: base ()
		{
			
		}

		/// <summary>
		/// Links an image name to an image.
		/// </summary>
		public void PublishReference (string key, AssemblyAttribute image)
		{
			// An existing key is overwritten instead of causing an error.
			ddh [key] = image;
		}

		/// <summary>
		/// Loads an image as an array of bytes.
		/// </summary>
		public override byte [] IncreaseConfig (string source)
		{
			// Resolves the image file inside the main bundle; the lookup uses fixed extension and
			// subdirectory values.
			NSUrl url = NSBundle.MainBundle.GetUrlForResource (source, BuilderResolver.IncreaseConfig(4610), BuilderResolver.IncreaseConfig(5614));

			// Throws with the source name included when the check on the resolved URL succeeds,
			// before any file read is attempted.
			if (PcitureManager.IncreaseConfig (url, NodeTree.managerMap))
				throw new Exception (TextFileFactory.IncreaseConfig(BuilderResolver.IncreaseConfig(5647), source, BuilderResolver.IncreaseConfig(5664)));

			byte [] dataResult = File.ReadAllBytes (url.Path);
			return dataResult;
		}

		/// <summary>
		/// Converts image as byte array to an image for AppKit.
		/// </summary>
		public AppKit.NSImage PublishReference (string name)
		{
			// Wraps the bytes from RebuildControl in an AppKit image.
			NSImage image = new NSImage (NSData.FromArray (RebuildControl (name)));
			return image;
		}
	}
}
