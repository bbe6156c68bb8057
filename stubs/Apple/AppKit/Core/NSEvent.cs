// Stand-in for Apple's AppKit framework (the host; draws nothing): input events, tracking areas,
// dragging and the pasteboard. Events only come from the host's window server, which is absent,
// so none are made here; the pasteboard holds what was written to it.
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public class NSEvent : NSObject
	{
		NSEvent () { }

		public static double DoubleClickInterval => 0.5;

		public CGPoint LocationInWindow { get; }

		public NSEventModifierMask ModifierFlags { get; }

		public nint ButtonNumber { get; }

		public nint ClickCount { get; }

		public ushort KeyCode { get; }

		public nfloat DeltaY { get; }

		public nfloat ScrollingDeltaX { get; }

		public nfloat ScrollingDeltaY { get; }

		public bool HasPreciseScrollingDeltas { get; }

		public nfloat Magnification { get; }
	}

	public class NSTrackingArea : NSObject
	{
		public NSTrackingArea (CGRect rect, NSTrackingAreaOptions options, NSObject owner, NSDictionary userInfo) { }
	}

	public interface NSDraggingInfo
	{
		NSPasteboard DraggingPasteboard { get; }
	}

	public class NSPasteboard : NSObject
	{
		readonly Dictionary<string, object> contents = new Dictionary<string, object> ();

		NSPasteboard () { }

		public static NSPasteboard GeneralPasteboard { get; } = new NSPasteboard ();

		public static NSString NSUrlType { get; } = new NSString ("public.url");

		public static NSString NSFilenamesType { get; } = new NSString ("NSFilenamesPboardType");

		nint changeCount;

		public nint ClearContents ()
		{
			lock (contents)
				contents.Clear ();
			return ++changeCount;
		}

		public nint DeclareTypes (string [] newTypes, NSObject newOwner) => ClearContents ();

		public bool SetStringForType (string str, string dataType)
		{
			lock (contents)
				contents [dataType] = str;
			return true;
		}

		public bool WriteObjects (INSPasteboardWriting [] objects)
		{
			lock (contents)
				contents ["objects"] = objects;
			return true;
		}

		public NSObject GetPropertyListForType (string dataType)
		{
			lock (contents)
				return contents.TryGetValue (dataType, out var value) ? value as NSObject : null;
		}
	}
}
