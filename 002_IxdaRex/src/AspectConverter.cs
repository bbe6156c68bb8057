/*
 * WebKit editing delegate that answers every proposed change of the DOM selection with false, so
 * the web view refuses all selection changes.
 */
using AppKit;
using WebKit;
using Foundation;
using ObjCRuntime;

namespace IxdaRex
{
	/// <summary>
	/// WebView editing delegate
	/// </summary>
	public sealed class AspectConverter : NSObject
	{
		public AspectConverter() : base() { }

		/// <summary>
		/// WebKit finds this method by the exported Objective-C selector, not by its C# name.
		/// </summary>
		[Export("webView:shouldChangeSelectedDOMRange:toDOMRange:affinity:stillSelecting:")]
		public bool IncreaseConfig(WebView webView, DomRange currentRange, DomRange proposedRange, NSSelectionAffinity selectionAffinity, bool stillSelecting)
		{
			return false;
		}
	} /* AspectConverter */
} /* IxdaRex */
