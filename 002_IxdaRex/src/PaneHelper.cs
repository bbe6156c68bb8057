/*
 * Window that hosts a WebKit WebView whose page can call back into C#. The window is exposed to
 * page script under a name from BuilderResolver, and only selectors listed in allowedSelectors are
 * visible to script. Script calls reach the exported invoke methods, which look up handlers by
 * name in the actions or functions dictionaries filled through the IncreaseConfig overloads.
 * RebuildControl fills placeholders in the HTML from the replacements dictionary before loading
 * it. Navigation is filtered by URL scheme: some schemes load in place, some open through
 * NSWorkspace, and one runs window commands chosen by host.
 */
using AppKit;
using WebKit;
using CoreGraphics;
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;
using ObjCRuntime;

namespace IxdaRex
{
	public sealed class PaneHelper : NSWindow
	{
		private WebView webView;

		/// <summary>
		/// Static and reassigned by each constructor, so it refers to the editing delegate of the
		/// most recently built window.
		/// </summary>
		public static AspectConverter sx;

		/// <summary>
		/// Compared against Selector.Name in the exclusion check; any selector not listed here is
		/// hidden from page script.
		/// </summary>
		static readonly string[] allowedSelectors = new string[] { BuilderResolver.IncreaseConfig(4789), BuilderResolver.IncreaseConfig(4804), BuilderResolver.IncreaseConfig(4837), BuilderResolver.IncreaseConfig(4870) };

		/// <summary>
		/// Placeholder name to replacement text; RebuildControl(string, string) sets an entry, and
		/// a later call for the same key replaces it.
		/// </summary>
		private Dictionary<string, string> replacements = new Dictionary<string, string>();
		/// <summary>
		/// Handlers with no result, reached through the invoke: selectors; adding a name twice
		/// throws ArgumentException.
		/// </summary>
		private Dictionary<string, Action<IEnumerable<NSObject>>> actions = new Dictionary<string, Action<IEnumerable<NSObject>>>();
		/// <summary>
		/// Handlers that return an NSObject to script, reached through the invokeForResult:
		/// selectors.
		/// </summary>
		private Dictionary<string, Func<IEnumerable<NSObject>, NSObject>> functions = new Dictionary<string, Func<IEnumerable<NSObject>, NSObject>>();

		public PaneHelper(CGRect frame, string title = "", NSWindowStyle style = NSWindowStyle.Titled | NSWindowStyle.Closable) : base(frame, style, NSBackingStore.Buffered, false)
		{
			this.Title = title;

			// setup web view
			this.webView = new WebView(new CGRect(WindowLayout.IncreaseConfig(0), WindowLayout.IncreaseConfig(0), LineFactory.IncreaseConfig(frame.Size.Width, WindowLayout.IncreaseConfig(50)), frame.Size.Height), string.Empty, string.Empty);
			// Every navigation decision for this web view runs through OnDecidePolicyForNavigation
			// on this instance.
			this.webView.DecidePolicyForNavigation += (object sender, WebNavigationPolicyEventArgs e) => this.OnDecidePolicyForNavigation(sender, e);

			// Registers this window with the page's script object, which makes the exported
			// methods below callable from page script.
			this.webView.WindowScriptObject.SetValueForKey(this, new NSString(BuilderResolver.IncreaseConfig(4782)));
			// Sets the static sx and the editing delegate to the same new instance.
			this.webView.EditingDelegate = sx = new AspectConverter();
			this.webView.UIDelegate = new ContextScope();

			this.ContentView.AddSubview(this.webView);
		}

		/// <summary>
		/// Each branch settles the decision token once. Only the first scheme is allowed to load,
		/// and any scheme that matches no branch is ignored.
		/// </summary>
		private void OnDecidePolicyForNavigation(object sender, WebNavigationPolicyEventArgs e)
		{
			try
			{
				if (e.OriginalUrl.Scheme == BuilderResolver.IncreaseConfig(4610))
				{
					WebView.DecideUse(e.DecisionToken);
				}

				else if (e.OriginalUrl.Scheme == BuilderResolver.IncreaseConfig(4623) || e.OriginalUrl.Scheme == BuilderResolver.IncreaseConfig(4632) || e.OriginalUrl.Scheme == BuilderResolver.IncreaseConfig(4643))
				{
					// The web view does not load the URL; NSWorkspace opens it in the application
					// registered for that scheme instead.
					WebView.DecideIgnore(e.DecisionToken);

					var success = NSWorkspace.SharedWorkspace.OpenUrl(e.OriginalUrl);
				}

				else if (e.OriginalUrl.Scheme == BuilderResolver.IncreaseConfig(4656))
				{
					// For this scheme the host picks a window command, and any other host does
					// nothing. The navigation is ignored in both cases.
					if (e.OriginalUrl.Host == BuilderResolver.IncreaseConfig(4671))
					{
						this.Close();
					}

					else if (e.OriginalUrl.Host == BuilderResolver.IncreaseConfig(4682))
					{
						this.ShowDebugInfo();
					}

					WebView.DecideIgnore(e.DecisionToken);
				}

				else
				{
					WebView.DecideIgnore(e.DecisionToken);
				}
			}

			catch (Exception ex)
			{
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}

		/// <summary>
		/// Joins the ActionFactory.ProcessTextFile text and the license debug lines through
		/// ConfigSet.IncreaseConfig, then shows the result as an informational alert through
		/// ViewService.IncreaseConfig.
		/// </summary>
		void ShowDebugInfo()
		{
			var txt = string.Empty;

			txt = ConfigSet.IncreaseConfig(BuilderResolver.IncreaseConfig(4705), ActionFactory.ProcessTextFile());
			txt = ConfigSet.IncreaseConfig(txt, string.Join(Environment.NewLine, ComponentEditor.LicenseService.GetDebugInfo(true, true)));

			// Strips '=' and newline characters from both ends; for example, "==\nabc\n=" becomes
			// "abc".
			txt = txt.Trim(new char[] { '=', '\n' });

			ViewService.IncreaseConfig(BuilderResolver.IncreaseConfig(4748), txt, NSAlertStyle.Informational);
		}

		/// <summary>
		/// The request goes through the same navigation policy handler, so its URL scheme decides
		/// whether it loads.
		/// </summary>
		public void IncreaseConfig(string url)
		{
			this.webView.MainFrame.LoadRequest(new NSUrlRequest(new NSUrl(url)));
		}

		/// <summary>
		/// Each key is wrapped in two BuilderResolver strings to form its placeholder, and every
		/// occurrence is replaced by the stored value. The HTML is then loaded with
		/// NodeTree.managerMap as its base URL.
		/// </summary>
		public void RebuildControl(string html)
		{
			foreach (var pair in this.replacements)
			{
				html = html.Replace(TextFileFactory.IncreaseConfig(BuilderResolver.IncreaseConfig(4757), pair.Key, BuilderResolver.IncreaseConfig(4760)), pair.Value);
			}

			this.webView.MainFrame.LoadHtmlString(html, NodeTree.managerMap);
		}

		public override bool CanBecomeKeyWindow
		{
			get
			{
				var result = default(bool);

				try
				{
					result = true;
				}

				catch (Exception ex)
				{
					ProcessSite.Instance.IncreaseConfig(ex);
				}

				return result;
			}
		}

		/// <summary>
		/// Returning true reports every key equivalent as handled, so none of them reaches the
		/// menus or other responders.
		/// </summary>
		public override bool PerformKeyEquivalent(NSEvent theEvent)
		{
			return true;
		}

		/// <summary>
		/// WebKit asks this for each selector before exposing it to script; true hides the
		/// selector, so only those in allowedSelectors are callable.
		/// </summary>
		[Export("isSelectorExcludedFromWebScript:")]
		public static bool IncreaseConfig(Selector selector)
		{
			return !allowedSelectors.Contains(selector.Name);
		}

		/// <summary>
		/// The dictionary indexer throws KeyNotFoundException if no action was registered under the
		/// converted name.
		/// </summary>
		[Export("invoke:")]
		public void IncreaseConfig(NSString name)
		{
			this.actions[TextFileStream.IncreaseConfig(name)].Invoke(new List<NSObject>());
		}

		/// <summary>
		/// The script array is unpacked into a list before the action runs.
		/// </summary>
		[Export("invoke:withArgs:")]
		public void IncreaseConfig(NSString name, WebScriptObject scriptArgs)
		{
			var args = this.GetArguments(scriptArgs);
			this.actions[TextFileStream.IncreaseConfig(name)].Invoke(args);
		}

		/// <summary>
		/// dua and dub work like the two invoke methods, but they use the functions dictionary and
		/// hand the handler's return value back to script.
		/// </summary>
		[Export("invokeForResult:")]
		public NSObject dua(NSString name)
		{
			return this.functions[TextFileStream.IncreaseConfig(name)].Invoke(new List<NSObject>());
		}

		[Export("invokeForResult:withArgs:")]
		public NSObject dub(NSString name, WebScriptObject scriptArgs)
		{
			var args = this.GetArguments(scriptArgs);
			return this.functions[TextFileStream.IncreaseConfig(name)].Invoke(args);
		}

		/// <summary>
		/// Reads the script array by index from zero until an element's Description equals a
		/// BuilderResolver string. That element ends the list and is not added.
		/// </summary>
		private IEnumerable<NSObject> GetArguments(WebScriptObject scriptArgs)
		{
			var args = new List<NSObject>();
			var i = 0;

			while (true)
			{
				var o = scriptArgs.WebScriptValueAtIndex(i++);
				if (o.Description == BuilderResolver.IncreaseConfig(4763))
				{
					break;
				}

				args.Add(o);
			}

			return args;
		}

		/// <summary>
		/// Wraps the parameterless action so it ignores script arguments; like the other overloads,
		/// it throws ArgumentException if the name is already registered.
		/// </summary>
		public void IncreaseConfig(string name, Action action)
		{
			this.actions.Add(name, args => action());
		}

		public void IncreaseConfig(string name, Action<IEnumerable<NSObject>> action)
		{
			this.actions.Add(name, action);
		}

		public void IncreaseConfig(string name, Func<IEnumerable<NSObject>, NSObject> function)
		{
			this.functions.Add(name, function);
		}

		/// <summary>
		/// A null value is stored as an empty string, so its placeholder is removed from the HTML
		/// instead of left in place.
		/// </summary>
		public void RebuildControl(string key, string value)
		{
			this.replacements[key] = value ?? string.Empty;
		}
	} /* PaneHelper */
} /* IxdaRex */
