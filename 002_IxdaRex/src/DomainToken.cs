/*
 * Drives a LiteHtml view that renders licensing dialog pages. It builds a dictionary passed to
 * each page render: the current license, a scope, two shims and any caller arguments. It also
 * hooks the view's callbacks for CSS, images, size, title and link clicks, then loads the first
 * page. Page HTML, stylesheets and images all come from NodeSet. A link click either closes the
 * window, raises RequestedCustom, loads another page in place, or opens the URL through
 * NSWorkspace. The window may be null, as MenuLayout passes, in which case sizing and title
 * updates are skipped.
 */
using System;
using System.Collections.Generic;

using AppKit;
using CoreGraphics;
using Foundation;
using LiteHtmlSharp.Mac;

using Seldevel.Licensing;

namespace IxdaRex
{
    public sealed class DomainToken
    {
        /// <summary>
        /// Read once during type initialization from a path relative to the working directory; a
        /// missing file makes first use of the type throw TypeInitializationException.
        /// </summary>
        public static readonly string DummyHTML = System.IO.File.ReadAllText("licensingdialog/dummy.html");

        private Dictionary<string, object> _jsArgs;
        private NSWindow _window;
        private LiteHtmlNSView _view;
        private string _instanceName;
        private string _timerPosition;
        private MenuItemScope _scope;
        private NodeSet _nodeSet;

        public Dictionary<string, object> JSArgs
        {
            get { return _jsArgs; }
            private set { _jsArgs = value; }
        }

        /// <summary>
        /// Callers' keys must not repeat "license", "scope", "LicenseType", "SubscriptionStatus" or
        /// each other, since Dictionary.Add throws ArgumentException on duplicates.
        /// </summary>
        public DomainToken(NSWindow window, LiteHtmlNSView view, string instanceName, Dictionary<string, object> args = null)
        {
            _window = window;
            _view = view;
            _instanceName = instanceName;
            _nodeSet = new NodeSet();
            _scope = new MenuItemScope();
            _scope.managerMap = ComponentEditor.CurrentLicense.ShortName();
            _scope.captionHandle = instanceName;
            _scope.categoryInstance = instanceName;
            _scope.timerPosition = "licensingdialog";

            JSArgs = new Dictionary<string, object>();
            JSArgs.Add("license", ComponentEditor.CurrentLicense);
            JSArgs.Add("scope", _scope);

            JSArgs.Add("LicenseType", new LicenseTypeShim());
            JSArgs.Add("SubscriptionStatus", new SubscriptionStatusShim());

            if (args != null)
            {
                foreach (var kvp in args)
                    JSArgs.Add(kvp.Key, kvp.Value);
            }

            // Handlers are attached before LoadResource so the first render already reports size,
            // title and resource requests.
            view.LiteHtmlContainer.ImportCssCallback = ImportCssCallback;
            view.LiteHtmlContainer.LoadImageCallback = LoadImageCallback;
            view.LiteHtmlContainer.DocumentSizeKnown += DocumentSizeKnown;
            view.LiteHtmlContainer.AnchorClicked += AnchorClicked;
            view.LiteHtmlContainer.CaptionDefined += CaptionDefined;

            LoadResource();
        }

        public event Action<string> RequestedCustom;

        /// <summary>
        /// With a window, first sizes it from NodeSet's dimensions for this instance name, then
        /// loads the page whose position combines the instance name with two fixed strings.
        /// </summary>
        private void LoadResource()
        {
            if (_window != null)
            {
                int width, height;
                _nodeSet.PublishReference(_instanceName, out width, out height);

                _window.SetContentSize(new CGSize(width, height));
            }

            LoadResource(TextFileFactory.IncreaseConfig(BuilderResolver.IncreaseConfig(7548), _instanceName, BuilderResolver.IncreaseConfig(7567)));
        }

        /// <summary>
        /// Re-renders the last loaded position with the current JSArgs; MenuLayout calls this every
        /// 30 seconds.
        /// </summary>
        public void PerformSelectors()
        {
            LoadResource(_timerPosition);
        }

        private void LoadResource(string newPosition)
        {
            // Stored before rendering so PerformSelectors and later reloads reuse this position.
            _timerPosition = newPosition;

            var html = _nodeSet.PublishReference(newPosition, JSArgs);

            _view.LoadHtml(html);
        }

        private void CaptionDefined(string newTitle)
        {
            if (_window != null)
                _window.Title = newTitle;
        }

        private void AnchorClicked(string url)
        {
            Uri uri;

            // Only absolute URLs are handled; relative or malformed ones are silently ignored.
            if (System.Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                // For the first scheme, a host matching either of two values closes the window (if
                // any), and any other host is raised through RequestedCustom; with no subscriber,
                // nothing happens.
                if (RegistrySerializer.IncreaseConfig(uri.Scheme, BuilderResolver.IncreaseConfig(4656)))
                {
                    string host = uri.Host;
                    if (host != null && (RegistrySerializer.IncreaseConfig(host, BuilderResolver.IncreaseConfig(7590)) || RegistrySerializer.IncreaseConfig(host, BuilderResolver.IncreaseConfig(7623))))
                    {
                        if (_window != null)
                            _window.PerformClose(ComponentEditor.Instance);

                        return;
                    }

                    if (RequestedCustom != null)
                        RequestedCustom(uri.Host);

                    return;
                }

                // For the second scheme, the whole URL becomes the new page position rendered in
                // the same view.
                if (RegistrySerializer.IncreaseConfig(uri.Scheme, BuilderResolver.IncreaseConfig(4610)))
                {
                    LoadResource(url);
                    return;
                }

                // Any other URL is passed through the scope, and the result replaces it only when
                // the ContextTable check holds, before opening it externally.
                var newSelector = _scope.IncreaseConfig(uri);

                if (ContextTable.IncreaseConfig(newSelector, OptionsToken.managerMap))
                    uri = newSelector;

                var success = NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(uri.ToString()));
            }
        }

        private void DocumentSizeKnown(CGSize size)
        {
            if (_window != null)
                _window.SetContentSize(size);
        }

        private string ImportCssCallback(string url, string media)
        {
            return _nodeSet.DeployCommand(url);
        }

        /// <summary>
        /// Renders the loaded image into a CGImage covering its full size from the origin and
        /// returns it with that same size.
        /// </summary>
        private global::LiteHtmlSharp.CoreGraphics.ImageHolder LoadImageCallback(string arg1)
        {
            var tryLoadNSImageResult = _nodeSet.PublishReference(arg1);

            var imageRect = new CGRect(new CGPoint(0, 0), tryLoadNSImageResult.Size);
            CGRect imageRect_ = imageRect;
            var cgImageRef = tryLoadNSImageResult.AsCGImage(ref imageRect_, null, EmulatorFactory.managerMap);

            return new LiteHtmlSharp.CoreGraphics.ImageHolder
            {
                Image = cgImageRef,
                Size = tryLoadNSImageResult.Size
            };
        }
    }
}
