using System.Linq;
using Foundation;
using AppKit;
using ObjCRuntime;
using CoreGraphics;
using WebKit;

namespace IxdaRex
{
	/// <summary>
	/// Web view delegate that prevents the selection from being changed.
	/// </summary>
	public sealed class VectorResolver : NSObject
	{
		public VectorResolver()
		{
		}

		[Export("webView:shouldChangeSelectedDOMRange:toDOMRange:affinity:stillSelecting:")]
		public bool OrderAssistant(WebView webView, DomRange currentRange, DomRange proposedRange, NSSelectionAffinity affinity, bool stillSelecting)
		{
			// Every selection change is turned down, so text in the web view cannot be selected.
			return false;
		}
	}
}
