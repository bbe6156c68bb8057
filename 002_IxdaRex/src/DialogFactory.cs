using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using Foundation;

namespace IxdaRex
{
	public static class DialogFactory
	{
		/// <summary>
		/// A window that is passed in but not visible is swapped for ReferenceStream.managerMap; a
		/// null window is left as it is.
		/// </summary>
		public static void ShowCredits(NSWindow window = null)
		{
			if (window != null)
			{
				if (!window.IsVisible)
				{
					window = ReferenceStream.managerMap;
				}
			}

			var placeholder = new VectorConverter ();
			// 700 by 150 points is only the starting frame; the autoresizing mask lets the scroll
			// view grow with the dialog.
			var frame = new CGRect (0, 0, 700.0f, 150.0f);

			var scrollView = new NSScrollView(frame) {
				BackgroundColor = NSColor.Clear,
				DrawsBackground = false,
				HasVerticalRuler = true,
				HasHorizontalScroller = false,
				AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable,
				DocumentView = placeholder.TableView
			};
			var aboutView = new MemoryOptions(scrollView, LocalizationResources.IncreaseConfig(@"_label_credits_text"));
			var dialog = aboutView;

			// Buttons are added in this order: copy, licences, source code, close; each one calls
			// into placeholder.
			var actions = new List<FormEventArgs>();
			var copyAction = new FormEventArgs();
			copyAction.managerMap = LocalizationResources.IncreaseConfig(@"COPY");
			copyAction.asc = placeholder.CopyResource;
			actions.Add(copyAction);

			var licensesAction = new FormEventArgs();
			licensesAction.managerMap = LocalizationResources.IncreaseConfig(@"LICENSES");
			licensesAction.asc = placeholder.dvo;
			actions.Add(licensesAction);

			var sourceCodeAction = new FormEventArgs();
			sourceCodeAction.managerMap = LocalizationResources.IncreaseConfig(@"SOURCE_CODE");
			sourceCodeAction.asc = placeholder.RebuildControl;
			actions.Add(sourceCodeAction);

			var closeAction = new FormEventArgs();
			closeAction.managerMap = LocalizationResources.IncreaseConfig(@"CLOSE");
			closeAction.asc = placeholder.EnableFunction;
			actions.Add(closeAction);

			dialog.IncreaseConfig(actions);
			// Parent is set before the dialog is shown, so placeholder's actions can reach the
			// dialog.
			placeholder.Parent = aboutView;
			aboutView.IncreaseConfig ();
		}
	}
}
