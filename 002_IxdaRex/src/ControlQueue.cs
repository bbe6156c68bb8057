/*
 * Hosts a WebView page that can call back into C#. The window is exposed to script as MacWindow,
 * only the four invoke selectors pass the exclusion check, and each call runs a handler looked up
 * by name at call time. Navigation is filtered by URL scheme, and HTML loaded through JoinNode has
 * registered template values substituted at load time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using WebKit;

namespace IxdaRex
{
    public sealed class ControlQueue : NSWindow
    {
	    /// <summary>
	    /// Each constructor overwrites this with its own new editing delegate, so it holds the one
	    /// from the most recently built window.
	    /// </summary>
	    public static ComponentQueue ol;
	    private static readonly string[] scriptSelectors;
	    private Dictionary<string, string> templateValues = new Dictionary<string, string>();
	    private Dictionary<string, Action<IEnumerable<NSObject>>> actions = new Dictionary<string, Action<IEnumerable<NSObject>>>();
	    private Dictionary<string, Func<IEnumerable<NSObject>, NSObject>> functions = new Dictionary<string, Func<IEnumerable<NSObject>, NSObject>>();
	    private WebView webView;

        public override bool CanBecomeKeyWindow => true;

        public override bool PerformKeyEquivalent(NSEvent theEvent)
        {
            // Returning true reports every key equivalent as handled by this window.
            return true;
        }

        public ControlQueue(CGRect frame, string title = "", NSWindowStyle style = NSWindowStyle.Titled | NSWindowStyle.Closable) : base(frame, style, NSBackingStore.Buffered, false)
        {
            Title = title;

            webView = new WebView(new CGRect(0, 0, frame.Size.Width - 50, frame.Size.Height), string.Empty, string.Empty);
	        webView.DecidePolicyForNavigation += OnDecidePolicyForNavigation;

	        webView.WindowScriptObject.SetValueForKey(this, new NSString("MacWindow"));
			webView.EditingDelegate = ol = new ComponentQueue();

			webView.UIDelegate = new ClientProvider();

            ContentView.AddSubview(webView);
        }

		static ControlQueue()
		{
			string[] selectors = new string[4];
			selectors[0] = "invoke:";
			selectors[1] = "invoke:withArgs:";
			selectors[2] = "invokeForResult:";
			selectors[3] = "invokeForResult:withArgs:";
			scriptSelectors = selectors;
		}
		private void OnDecidePolicyForNavigation(object sender, WebNavigationPolicyEventArgs e)
		{
			// Only file URLs load in the view. Web and mail links are refused here and handed to
			// the system workspace, ixdarex URLs run a command chosen by host, and every other
			// scheme is refused.
			if (e.OriginalUrl.Scheme == "file")
			{
				WebView.DecideUse(e.DecisionToken);
			}
			else if (e.OriginalUrl.Scheme == "http" || e.OriginalUrl.Scheme == "https" || e.OriginalUrl.Scheme == "mailto")
			{
				WebView.DecideIgnore(e.DecisionToken);
				NSWorkspace.SharedWorkspace.OpenUrl(e.OriginalUrl);
			}
			else if (e.OriginalUrl.Scheme == "ixdarex")
			{
				if (e.OriginalUrl.Host == "close")
				{
					Close();
				}
				else if (e.OriginalUrl.Host == "copysupport")
				{
					CopySupportInfo();
				}
				// Reached for every ixdarex host, including unknown ones, so these URLs never
				// navigate the view.
				WebView.DecideIgnore(e.DecisionToken);
			}
			else
			{
				WebView.DecideIgnore(e.DecisionToken);
			}
		}
		private void CopySupportInfo()
		{
			string text = "**IxdaRex version " + IconToken.ReduceProject();
			text += string.Join(Environment.NewLine, DatabaseResolver.LicenseService.GetDebugInfo(true, true));
			text = text.Trim('=', '\n');
			DiskQueue.ReplaceRegistry("Version information copied", text, NSAlertStyle.Informational);
		}

        public void ReplaceRegistry(string url)
        {
            webView.MainFrame.LoadRequest(new NSUrlRequest(new NSUrl(url)));
        }

        public void JoinNode(string html)
        {
            foreach (var pair in templateValues)
            {
                // The format string wraps the key in double braces, so key title replaces every
                // {{title}}. Placeholders with no registered key stay in the HTML.
                html = html.Replace(string.Format("{{{{{0}}}}}", pair.Key), pair.Value);
            }

            webView.MainFrame.LoadHtmlString(html, CommandConverter.addressHandle);
        }

		[Export("isSelectorExcludedFromWebScript:")]
		public static bool ReplaceRegistry(Selector selector)
		{
			// Returning false exposes a selector to script, so only the four names set in the
			// static constructor are callable.
			return !scriptSelectors.Contains<string>(selector.Name);
		}

		[Export("invoke:")]
        public void ReplaceRegistry(NSString name)
        {
            // The dictionary indexer throws KeyNotFoundException if no action is registered under
            // the converted name.
            actions[ConfigStream.ReplaceRegistry(name)].Invoke(new List<NSObject>());
        }

		[Export("invoke:withArgs:")]
        public void ReplaceRegistry(NSString name, WebScriptObject args)
        {
            IEnumerable<NSObject> arguments = this.GetArguments(args);
            actions[ConfigStream.ReplaceRegistry(name)].Invoke(arguments);
        }

		[Export("invokeForResult:")]
		public NSObject etc(NSString name)
		{
			// Results come from the functions dictionary, which is separate from actions, so a
			// name must be registered with a Func to be called this way.
			return functions[ConfigStream.ReplaceRegistry(name)].Invoke(new List<NSObject>());
		}

		[Export("invokeForResult:withArgs:")]
        public NSObject etd(NSString name, WebScriptObject args)
        {
            IEnumerable<NSObject> arguments = this.GetArguments(args);
            return functions[ConfigStream.ReplaceRegistry(name)].Invoke(arguments);
        }

		private IEnumerable<NSObject> GetArguments(WebScriptObject scriptObject)
		{
			List<NSObject> arguments = new List<NSObject>();
			int index = 0;
			// Reads index 0, 1, 2 and so on until a value describes itself as undefined. A script
			// array of two values is read at 0 and 1, and the loop stops at 2.
			while (true)
			{
				NSObject value = scriptObject.WebScriptValueAtIndex(index++);
				if (value.Description == "undefined")
				{
					break;
				}
				arguments.Add(value);
			}
			return arguments;
		}

        public void ReplaceRegistry(string name, Action action)
        {
            // Add throws ArgumentException on a duplicate name, and this wrapper discards the
            // script arguments.
            actions.Add(name, args => action());
        }

        public void ReplaceRegistry(string name, Action<IEnumerable<NSObject>> action)
        {
            actions.Add(name, action);
        }

        public void ReplaceRegistry(string name, Func<IEnumerable<NSObject>, NSObject> function)
        {
            functions.Add(name, function);
        }

        public void JoinNode(string key, string value)
        {
            // Null is stored as an empty string, and a repeated key overwrites the earlier value.
            templateValues[key] = value ?? string.Empty;
        }
    }
}
