/*
 * Builds a dialog around a VectorConverter's table inside a 700 by 150 scroll view, with four
 * action buttons wired to that converter's methods, and then calls aboutView.IncreaseConfig.
 */
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using Foundation;

namespace IxdaRex
{
	public static class DialogFactory
	{
		public static void IncreaseConfig(NSWindow window = null)
		{
			if (window != null)
			{
				if (!window.IsVisible)
				{
					// An invisible window is replaced with ReferenceStream.managerMap, while a
					// null argument stays null.
					window = ReferenceStream.managerMap;
				}
			}

			var placeholder = new VectorConverter ();
			var frame = new CGRect (0, 0, 700.0f, 150.0f);

			// The table scrolls vertically only, and the scroll view resizes with its container in
			// both directions.
			var scrollView = new NSScrollView(frame) {
				BackgroundColor = NSColor.Clear,
				DrawsBackground = false,
				HasVerticalScroller = true,
				HasHorizontalScroller = false,
				AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable,
				DocumentView = placeholder.TableView
			};
			var aboutView = new MemoryOptions(scrollView, BuilderResolver.IncreaseConfig(11879));
			var dialog = aboutView;

			// Buttons are added in this order: open, delete, open and save, close; each one calls
			// into placeholder.
			var actions = new List<FormEventArgs>();
			var openAction = new FormEventArgs();
			openAction.managerMap = BuilderResolver.IncreaseConfig(11910);
			openAction.asc = placeholder.OpenSelectedSessions;
			actions.Add(openAction);

			var deleteAction = new FormEventArgs();
			deleteAction.managerMap = BuilderResolver.IncreaseConfig(11919);
			deleteAction.asc = placeholder.DeleteSelectedSessions;
			actions.Add(deleteAction);

			var openAndSaveAction = new FormEventArgs();
			openAndSaveAction.managerMap = BuilderResolver.IncreaseConfig(11932);
			openAndSaveAction.asc = placeholder.OpenAndExtractSelectedSessions;
			actions.Add(openAndSaveAction);

			var closeAction = new FormEventArgs();
			closeAction.managerMap = BuilderResolver.IncreaseConfig(3024);
			closeAction.asc = placeholder.NotifyOpen;
			actions.Add(closeAction);

			dialog.IncreaseConfig(actions);
			// Parent is set after the actions are registered and before the final aboutView call,
			// so the converter refers to its dialog by the time that call runs.
			placeholder.Parent = aboutView;
			aboutView.IncreaseConfig ();
		}
	}
}
