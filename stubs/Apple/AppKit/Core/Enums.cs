// Stand-in for Apple's AppKit framework (the host; draws nothing): the enums of the core types,
// with the host's values.
using System;

namespace AppKit
{
	[Flags]
	public enum NSWindowStyle : ulong
	{
		Titled = 1 << 0,
		Closable = 1 << 1,
		Miniaturizable = 1 << 2,
		Resizable = 1 << 3,
		DocModal = 1 << 6,
		TexturedBackground = 1 << 8,
		FullScreenWindow = 1 << 14,
	}

	public enum NSBackingStore : ulong
	{
		Buffered = 2,
	}

	[Flags]
	public enum NSViewResizingMask : ulong
	{
		MinXMargin = 1,
		WidthSizable = 2,
		MaxXMargin = 4,
		MinYMargin = 8,
		HeightSizable = 16,
		MaxYMargin = 32,
	}

	[Flags]
	public enum NSWindowCollectionBehavior : ulong
	{
		Default = 0,
		FullScreenPrimary = 1 << 7,
	}

	public enum NSWindowOrderingMode : long
	{
		Below = -1,
	}

	public enum NSCellStateValue : long
	{
		Off = 0,
		On = 1,
	}

	public enum NSAlertStyle : ulong
	{
		Warning = 0,
		Informational = 1,
		Critical = 2,
	}

	public enum NSAlertButtonReturn : long
	{
		First = 1000,
		Second = 1001,
	}

	public enum NSModalResponse : long
	{
		OK = 1,
		Stop = -1000,
	}

	public enum NSApplicationActivationPolicy : long
	{
		Regular = 0,
		Prohibited = 2,
	}

	[Flags]
	public enum NSApplicationActivationOptions : ulong
	{
		ActivateIgnoringOtherApps = 2,
	}

	public enum NSApplicationTerminateReply : ulong
	{
		Cancel = 0,
		Now = 1,
		Later = 2,
	}

	[Flags]
	public enum NSEventModifierMask : ulong
	{
		ControlKeyMask = 1 << 18,
		CommandKeyMask = 1 << 20,
	}

	[Flags]
	public enum NSTrackingAreaOptions : ulong
	{
		MouseEnteredAndExited = 0x01,
		MouseMoved = 0x02,
		ActiveInKeyWindow = 0x20,
		ActiveAlways = 0x80,
	}

	[Flags]
	public enum NSDragOperation : ulong
	{
		None = 0,
		Copy = 1,
	}

	[Flags]
	public enum NSFontTraitMask : ulong
	{
		Italic = 1,
		Bold = 2,
	}

	[Flags]
	public enum NSFontSymbolicTraits : uint
	{
		MonoSpaceTrait = 1 << 10,
	}

	public enum NSStatusItemLength
	{
		Square = -2,
	}

	public enum NSImageName
	{
		AdvancedPreferences,
	}

	public enum NSImageScale : ulong
	{
		ProportionallyUpOrDown = 3,
	}

	public enum NSBitmapImageFileType : ulong
	{
		Png = 4,
	}

	[Flags]
	public enum NSBitmapFormat : ulong
	{
		AlphaFirst = 1,
	}

	public enum NSTextAlignment : ulong
	{
		Left = 0,
		Right = 1,
		Center = 2,
	}

	public enum NSLineBreakMode : ulong
	{
		Clipping = 2,
		TruncatingTail = 4,
		TruncatingMiddle = 5,
	}
}
