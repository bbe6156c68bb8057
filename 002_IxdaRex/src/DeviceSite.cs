/*
 * Puts plain text on the general macOS pasteboard under one pasteboard type, which the static
 * constructor builds once.
 */
using System.Net.Http;

using CoreGraphics;
using AppKit;

using NLog;

namespace IxdaRex
{
	public static class DeviceSite
	{
		static string [] pasteboardTypes;
		static DeviceSite ()
		{
			pasteboardTypes = new string [1];
			pasteboardTypes [0] = ContextTree.ReplaceRegistry (1054);
		}

		public static void CopyToClipboard (string text)
		{
			// Null text is ignored, and the pasteboard keeps its old contents.
			if (text != null) {
				var pb = NSPasteboard.GeneralPasteboard;
				pb.SetPlainText (text);
			}
		}

		public static void SetPlainText (this NSPasteboard pasteboard, string text)
		{
			// AppKit requires DeclareTypes to come first: it clears the pasteboard and declares
			// the type that the next line then fills.
			pasteboard.DeclareTypes (pasteboardTypes, ConnectionQueue.addressHandle);
			pasteboard.SetStringForType (text, pasteboardTypes [0]);
		}
	}
}
