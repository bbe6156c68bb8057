// Stand-in for Apple's WebKit (legacy WebView) as Xamarin.Mac binds it (host; draws nothing). A
// request to load is first put to the navigation policy handler, as on the host; no page loads,
// renders or runs here.
using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using Foundation;

namespace WebKit
{
	public class DomRange : NSObject
	{
	}

	public class WebScriptObject : NSObject
	{
		readonly Dictionary<string, NSObject> values = new Dictionary<string, NSObject> ();

		public void SetValueForKey (NSObject value, NSString key) => values [key.ToString ()] = value;

		// Script arrays come from page scripts, which do not run here: there are no values.
		public NSObject WebScriptValueAtIndex (int index) => null;
	}

	public class WebFrame : NSObject
	{
		readonly WebView webView;

		internal WebFrame (WebView webView) { this.webView = webView; }

		public void LoadRequest (NSUrlRequest request) => webView.DecideNavigation (request.Url);

		public void LoadHtmlString (string str, NSUrl baseUrl) { }
	}

	public class WebNavigationPolicyEventArgs : EventArgs
	{
		internal WebNavigationPolicyEventArgs (NSUrl originalUrl, NSObject decisionToken)
		{
			OriginalUrl = originalUrl;
			DecisionToken = decisionToken;
		}

		public NSUrl OriginalUrl { get; }

		public NSObject DecisionToken { get; }
	}

	public class WebUIDelegate : NSObject
	{
		public virtual NSMenuItem [] UIGetContextMenuItems (WebView sender, NSDictionary forElement, NSMenuItem [] defaultMenuItems) => defaultMenuItems;

		public virtual NSEventModifierMask UIDragSourceActionMask (WebView webView, CGPoint point) => 0;

		public virtual NSEventModifierMask UIGetDragDestinationActionMask (WebView webView, NSDraggingInfo draggingInfo) => 0;
	}

	public class WebView : NSView
	{
		sealed class Decision : NSObject
		{
			public bool Use;
		}

		public WebView (CGRect frame, string frameName, string groupName) : base (frame)
		{
			MainFrame = new WebFrame (this);
		}

		public event EventHandler<WebNavigationPolicyEventArgs> DecidePolicyForNavigation;

		public WebFrame MainFrame { get; }

		public WebScriptObject WindowScriptObject { get; } = new WebScriptObject ();

		public NSObject EditingDelegate { get; set; }

		public WebUIDelegate UIDelegate { get; set; }

		public static void DecideUse (NSObject token) => ((Decision) token).Use = true;

		public static void DecideIgnore (NSObject token) => ((Decision) token).Use = false;

		// Without a handler, navigation goes ahead.
		internal bool DecideNavigation (NSUrl url)
		{
			if (DecidePolicyForNavigation == null)
				return true;
			var decision = new Decision ();
			DecidePolicyForNavigation (this, new WebNavigationPolicyEventArgs (url, decision));
			return decision.Use;
		}
	}
}
