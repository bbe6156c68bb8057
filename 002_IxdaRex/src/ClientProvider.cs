using Foundation;
using AppKit;
using CoreGraphics;
using WebKit;

namespace IxdaRex
{
    /// <summary>
    /// Quick class to turn off a webview's contextual menu option e.g. when clicking on it 
    ///  </summary>
    public sealed class ClientProvider : WebUIDelegate
    {
        public ClientProvider() { }

        #region [ Methods ]

        public override NSMenuItem[] UIGetContextMenuItems(WebView sender, NSDictionary forElement, NSMenuItem[] defaultMenuItems)
        {
            // empty menu items means no menu
            return null;
        }

        public override NSEventModifierMask UIDragSourceActionMask(WebView webView, CGPoint point)
        {
            // no drag operation for our page.
            return (NSEventModifierMask)0;
        }

        public override NSEventModifierMask UIGetDragDestinationActionMask(WebView webView, NSDraggingInfo draggingInfo)
        {
            // no drag operation for our page.
            return (NSEventModifierMask)0;
        }

        #endregion
    }
}
