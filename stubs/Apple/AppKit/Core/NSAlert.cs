// Stand-in for Apple's AppKit framework (the host; draws nothing): alerts and file panels. No one
// answers them here: a modal alert returns its first button at once, an alert sheet waits until
// the code ends it, and a file panel returns cancel unless a URL was set in code.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public class NSAlert : NSObject
	{
		readonly List<NSButton> buttons = new List<NSButton> ();
		NSWindow window;
		bool legacy;

		// The legacy form: RunModal answers 1 for the default button, not 1000.
		public static NSAlert WithMessage (string message, string defaultButton, string alternateButton, string otherButton, string full)
		{
			var alert = new NSAlert { MessageText = message, InformativeText = full, legacy = true };
			foreach (var title in new [] { defaultButton, alternateButton, otherButton })
				if (title != null)
					alert.AddButton (title);
			return alert;
		}

		public string MessageText { get; set; } = string.Empty;

		public string InformativeText { get; set; } = string.Empty;

		public NSAlertStyle AlertStyle { get; set; }

		public NSView AccessoryView { get; set; }

		public bool ShowsSuppressionButton { get; set; }

		public NSWindow Window => window ?? (window = new NSWindow (CGRect.Empty, NSWindowStyle.Titled, NSBackingStore.Buffered, false));

		public NSButton AddButton (string title)
		{
			var button = new NSButton { Title = title };
			buttons.Add (button);
			return button;
		}

		nint FirstButton => legacy ? 1 : (nint) (long) NSAlertButtonReturn.First;

		public nint RunModal () => FirstButton;

		public void BeginSheet (NSWindow window) => Window.MakeKeyAndOrderFront (this);

		// The handler runs when the sheet ends (NSWindow.EndSheet), with the code it ends with.
		public void BeginSheetForResponse (NSWindow parentWindow, Action<nint> onEnded)
		{
			Window.SheetEnded = onEnded;
			Window.MakeKeyAndOrderFront (this);
		}

		public Task<nint> BeginSheetAsync (NSWindow window) => Task.FromResult (FirstButton);
	}

	public class NSSavePanel : NSObject
	{
		public string Title { get; set; }

		public string [] AllowedFileTypes { get; set; }

		public bool AllowsOtherFileTypes { get; set; }

		public string NameFieldStringValue { get; set; }

		// No one picks a file here; code may set the answer.
		public NSUrl Url { get; set; }

		public nint RunModal () => Url != null ? 1 : 0;
	}

	public class NSOpenPanel : NSSavePanel
	{
		public bool AllowsMultipleSelection { get; set; }

		public bool CanChooseDirectories { get; set; }

		public bool CanChooseFiles { get; set; } = true;

		public string Directory { get; set; }

		public bool FloatingPanel { get; set; }

		// No one picks files here; code may set the answer.
		public NSUrl [] Urls { get; set; }

		public nint RunModal (string [] types) => Urls != null && Urls.Length > 0 ? 1 : 0;
	}
}
