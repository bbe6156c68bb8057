using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using LiteHtmlSharp.Mac;
using Foundation;
using AppKit;
using CoreGraphics;
using LiteHtmlSharp;
using LiteHtmlSharp.CoreGraphics;

namespace IxdaRex
{
	/// <summary>
	/// Drives an HTML license page inside a LiteHtml view, wiring script arguments, resource
	/// loading, link handling and window sizing.
	/// </summary>
	public sealed class ReferenceSet
	{
		static public readonly string td = ScreenResources.Resources.GetString (ContextTree.ReplaceRegistry (5128), true);

		///<summary>
		/// This is invoked when a link using the application's own scheme is clicked,
		/// passing the host of that link.
		///</summary>
		public event Action<string> ReplaceRegistry;

		private Dictionary<string, object> jsArgs;
		public Dictionary<string, object> JSArgs
		{
			get
			{
				return jsArgs;
			}
			private set
			{
				jsArgs = value;
			}
		}

		private AppKit.NSWindow window;
		private LiteHtmlSharp.Mac.LiteHtmlNSView view;
		private string initialHtml;
		private string currentHtml;

		private TreeNodeDesigner scriptService;

		private ProjectSet resources;

		/// <summary>
		/// The window may be null when the view is embedded; every window access checks for that
		/// and skips it.
		/// </summary>
		public ReferenceSet (NSWindow aWindow, LiteHtmlNSView aView, string anInitialHtml, Dictionary<string, object> args = null)
		{
			window = aWindow;
			view = aView;
			initialHtml = anInitialHtml;

			resources = new ProjectSet ();

			scriptService = new TreeNodeDesigner ();

			//Pass in some variables to set for access in the JavaScript, both
			//initial variables, and a service object
			scriptService.addressHandle = ProcessEventArgs.eyv (DatabaseResolver.CurrentLicense);
			scriptService.containerCount = anInitialHtml;
			scriptService.idHeader = anInitialHtml;
			scriptService.optionsInitialized = ContextTree.ReplaceRegistry (5013);

			JSArgs = new Dictionary<string, object> ();
			JSArgs.Add (ContextTree.ReplaceRegistry (5020), DatabaseResolver.CurrentLicense);
			JSArgs.Add (ContextTree.ReplaceRegistry (5035), scriptService);
			JSArgs.Add (ContextTree.ReplaceRegistry (5060), new Seldevel.Licensing.LicenseTypeShim ());
			JSArgs.Add (ContextTree.ReplaceRegistry (5095), new Seldevel.Licensing.SubscriptionStatusShim ());

			// Extra arguments are added after the built-in ones, so a duplicate key throws from
			// Dictionary.Add.
			if (args != null) {
				foreach (var kvp in args)
					JSArgs.Add (kvp.Key, kvp.Value);
			}

			//Set up how the html container loads css and images, anchor links,
			//a method to invoke when the document size is known, and the title
			aView.LiteHtmlContainer.ImportCssRequest = OnImportCss;
			// Handlers are attached before the first load so the first page's CSS, images, size
			// and caption reach them.
			aView.LiteHtmlContainer.LoadImageCallback = LoadImage;
			aView.LiteHtmlContainer.DocumentSizeKnown += OnDocumentSizeKnown;
			aView.LiteHtmlContainer.AnchorClicked += OnAnchorClicked;
			aView.LiteHtmlContainer.CaptionDefined += SetTitle;

			PrepareReferenceService ();

			//Now load the initial view.
			LoadInitialPage ();
		}

		/// <summary>
		/// With a window, it is sized from the page's stated dimensions before loading, so it opens
		/// near the right size before the document size is known.
		/// </summary>
		private void LoadInitialPage ()
		{
			if (window != null) {
				int width, height;
				resources.RebuildDatabase (initialHtml, out width, out height);
				window.SetContentSize (new CGSize ((float)width, (float)height));
			}

			LoadPage (FunctionService.ReplaceRegistry (ContextTree.ReplaceRegistry (4927), initialHtml, ContextTree.ReplaceRegistry (4946)));
		}

		void PrepareReferenceService ()
		{
			ReferenceService aService = new ReferenceService ();
			// The service object is local and referenced by nothing that lives on after this
			// method returns.
			aService.owner = this;
		}

		///<summary>
		/// This is invoked from the outside (such as when an open license menu item is
		/// clicked) to reload the page currently shown.
		///</summary>
		public void ExitOptions ()
		{
			// Rebuilds the HTML from the current file, so the page picks up the current script
			// arguments.
			LoadPage (currentHtml);
		}

		private void LoadPage (string anHtmlFile)
		{
			// Recorded before rendering so a later reload shows the same page, including one
			// reached through a link.
			currentHtml = anHtmlFile;

			var html = resources.RebuildDatabase (anHtmlFile, JSArgs);
			view.LoadHtml (html);
		}

		private void SetTitle (string anInput)
		{
			if (window != null) {

				window.Title = anInput;
			}
		}

		private void OnAnchorClicked (string aUrl)
		{
			Uri useUrl = NetworkFactory.addressHandle;
			// Relative or malformed URLs fail TryCreate and the click is ignored.
			if (Uri.TryCreate (aUrl, UriKind.Absolute, out useUrl)) {
				if (useUrl.Scheme == ContextTree.ReplaceRegistry (3009)) {
					string host = useUrl.Host;
					// These two hosts close the window; any other host on the app scheme goes to
					// subscribers of the event.
					if (host != null && (host == ContextTree.ReplaceRegistry (4969) || host == ContextTree.ReplaceRegistry (5002))) {
						//Just close the window.
						if (window != null) {
							window.PerformClose (DatabaseResolver.Instance);
						}
					} else {
						if (ReplaceRegistry != null) {
							ReplaceRegistry.Invoke (useUrl.Host);
						}
					}
				} else if (useUrl.Scheme == ContextTree.ReplaceRegistry (2963)) {
					//Handle anchor links locally
					LoadPage (aUrl);
				} else {
					//Check to see if this URL should be redirected
					var redirectUrl = scriptService.ReplaceRegistry (useUrl);
					// The redirect replaces the clicked URL only when this check passes; otherwise
					// the original opens.
					if (SolutionToken.ReplaceRegistry (redirectUrl, NetworkFactory.addressHandle)) {
						useUrl = redirectUrl;
					}

					//Open in platform's native browser.
					NSWorkspace.SharedWorkspace.OpenUrl (new NSUrl (useUrl.ToString ()));
				}
			}
		}

		private void OnDocumentSizeKnown (LiteHtmlSize aSize)
		{
			if (window != null) {
				window.SetContentSize (aSize.ToCGSize ());
			}
		}

		private string OnImportCss (string aUrl, string anInitialCss)
		{
			return resources.HideBookmark (aUrl);
		}

		private LiteHtmlSharp.CoreGraphics.ImageHolder LoadImage (string anImageUrl)
		{
			// Every image is redrawn into a CGImage at its own size, starting at the origin.
			var image = resources.RebuildDatabase (anImageUrl);
			CGRect rect = new CGRect (new CGPoint (0, 0), image.Size);
			var cgImage = image.AsCGImage (ref rect, null, PartitionCollection.addressHandle);
			return new LiteHtmlSharp.CoreGraphics.ImageHolder { Image = cgImage, Size = image.Size };
		}

		private sealed class ReferenceService
		{
			internal XmlFileContext context;
			internal ReferenceSet owner;
		}
	}

	///<summary>
	/// This is just a view to be embedded inside a scroll view, adding some logic to
	/// it to refresh its state.
	///</summary>
	public sealed class SelectionTable : LiteHtmlSharp.Mac.LiteHtmlNSView
	{
		//Timer and associated object to refresh the state of the view about every 30 seconds.
		private ReferenceSet pages;
		private NSTimer refreshTimer;

		/// <summary>
		/// Shares the same static value as every ReferenceSet, read once when the class is first
		/// used.
		/// </summary>
		public SelectionTable () : base (CGRect.Empty, ReferenceSet.td)
		{
			// Passes no window, so page captions and size changes never resize anything here.
			pages = new ReferenceSet (null, this, ContextTree.ReplaceRegistry (5165), SelectionStream.addressHandle);
			refreshTimer = NSTimer.CreateRepeatingScheduledTimer (TimeSpan.FromSeconds (30.0), OnRefreshTimer);
		}

		private void OnRefreshTimer (NSTimer aTimer)
		{
			//This will cause it to refresh its state.
			pages.ExitOptions ();
			// The page reloads in place, so the enclosing scroll view is asked to lay out again
			// for any size change.
			this.Superview.NeedsLayout = true;
		}

		protected override void Dispose (bool disposing)
		{
			base.Dispose (disposing);

			//Stop the timer to prevent memory access after it was disposed.
			refreshTimer.Invalidate ();
		}
	}
}
