/*
 * Shows help tags through the shared NSHelpManager, either at a screen point or under a view, and
 * hides the shown one. Each distinct text gets one NSObject context key. That key is registered
 * once and reused for every later call with the same text.
 */
using System.Linq;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using Foundation;

namespace IxdaRex
{
	public static class StoreStack
	{
		static NSHelpManager helpManager = NSHelpManager.SharedHelpManager ();
		static Dictionary<string, NSObject> contextsByText = new Dictionary<string, NSObject> ();
		static Dictionary<NSObject, string> textsByContext = new Dictionary<NSObject, string> ();

		public static void IncreaseConfig (string a, NSView b)
		{
			// The view's bounds go to window coordinates and then to the screen, so b must sit in
			// a window.
			var frame = b.ConvertRectToView (b.Bounds, null);

			var location = b.Window.ConvertRectToScreen (frame);

			var x = new CGPoint (location.GetMidX(), location.Bottom);

			var t = IncreaseConfig (a, x);
		}
		
		public static NSObject IncreaseConfig (string a, CGPoint b)
		{
			NSObject key;

			if (!contextsByText.TryGetValue (a, out key)) {
				key = new NSObject ();
								
				helpManager.SetContext (new NSAttributedString (a), key);
				contextsByText.Add (a, key);
				textsByContext.Add (key, a);
			}
			
			var s = helpManager.ShowContext (key, b);

			return key;
		}

		public static void IncreaseConfig ()
		{
			var windows = NSApplication.SharedApplication.Windows;

			// Hides only the last window whose content view class name matches BuilderResolver
			// string 8693.
			var w = windows.LastOrDefault (IsHelpWindow);

			var t = w;
			if (t != null) {
				w.IsVisible = false;
			}
		}

		static bool IsHelpWindow (NSWindow a)
		{
			return a.ContentView.Class.Name == BuilderResolver.IncreaseConfig (8693);
		}
	}
}
