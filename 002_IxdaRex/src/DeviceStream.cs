/*
 * A flipped dialog view with an ImageContext in a scroll view, a second page scroll view with no
 * background, and Cancel and Save buttons. The constructor only creates and wires the subviews and
 * gives the buttons their size. All positions are assigned in ResizeSubviewsWithOldSize.
 * Exceptions in the overrides and handlers are passed to ProcessSite.Instance.IncreaseConfig
 * rather than thrown back into AppKit.
 */
using System;

using AppKit;
using Foundation;
using ObjCRuntime;
using CoreGraphics;

using Seldevel.ExceptionManagement;
using LocalizationResources;

namespace IxdaRex
{
	public sealed class DeviceStream
		: NSView
	{
		ImageContext outlineView;
		public ImageContext OutlineView {
			get { return outlineView; }
			private set { outlineView = value; }
		}
		NSScrollView outlineScrollView, pageScrollView;
		public NSScrollView PageScrollView {
			get { return pageScrollView; }
			private set { pageScrollView = value; }
		}
		NSButton buttonCancel, buttonSave;
		public NSButton ButtonCancel {
			get { return buttonCancel; }
			private set { buttonCancel = value; }
		}
		public NSButton ButtonSave {
			get { return buttonSave; }
			private set { buttonSave = value; }
		}

		// Margin between the buttons and the view edges.
		const float SMALL_MARGIN = 7;
		// Margin between buttons.
		const float MINISCULE_MARGIN = 3.5f;
		// Width of the outline scroll view.
		const float OUTLINE_SCROLL_VIEW_WIDTH = 170;
		// Margin around the scroll views.
		const float MEDIUM_MARGIN = 14;

		public DeviceStream ()
		{
			outlineView = new ImageContext ();
			outlineScrollView = new NSScrollView ();
			outlineScrollView.BorderType = NSBorderType.NoBorder;
			outlineScrollView.DocumentView = outlineView;
			outlineScrollView.AutoresizesSubviews = true;
			AddSubview (outlineScrollView);

			pageScrollView = new NSScrollView ();
			pageScrollView.DrawsBackground = false;
			AddSubview (pageScrollView);

			buttonCancel = new NSButton ();
			buttonCancel.Title = Strings.DialogCancelButton;
			buttonCancel.BezelStyle = NSBezelStyle.RegularSquare;
			buttonCancel.SizeToFit ();
			// The fitted frame goes through Inset with the WindowLayout-derived amounts. Only the
			// size counts here, since ResizeSubviewsWithOldSize sets X and Y later.
			buttonCancel.Frame = buttonCancel.Frame.Inset (WindowLayout.IncreaseConfig(-6), WindowLayout.IncreaseConfig(-2));
			buttonCancel.Activated += OnCancelDialog;
			AddSubview (buttonCancel);

			buttonSave = new NSButton ();
			buttonSave.Title = Strings.DialogSaveButton;
			buttonSave.BezelStyle = NSBezelStyle.RegularSquare;
			buttonSave.SizeToFit ();
			// Save takes Cancel's frame, so the two buttons always share one size and Save's own
			// SizeToFit result is overwritten.
			buttonSave.Frame = buttonCancel.Frame;
			buttonSave.Activated += OnConfirmDialog;
			AddSubview (buttonSave);
		}


		/// <summary>
		/// Returning true puts the origin at the top-left, so Y grows downward in the layout code
		/// below.
		/// </summary>
		public override bool IsFlipped {
			get {
				bool result = default(bool);
				try {
					result = true;
				} catch (Exception ex) {
					ProcessSite.Instance.IncreaseConfig (ex);
				}
				return result;
			}
		}

		void OnCancelDialog (object sender, EventArgs e)
		{
			try {
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig (ex);
			}
		}

		void OnConfirmDialog (object sender, EventArgs e)
		{
			try {
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig (ex);
			}
		}

		/// <summary>
		/// Save is placed first, because Cancel's X and Y and the heights of both scroll views are
		/// all taken from Save's new frame.
		/// </summary>
		public override void ResizeSubviewsWithOldSize (CGSize oldSize)
		{
			try {
				CGRect buttonSaveFrame = buttonSave.Frame;
				// Save's X and Y come through DialogEditor.IncreaseConfig from the bounds' width
				// and height, the SMALL_MARGIN value, and Save's own width and height.
				buttonSaveFrame.X = DialogEditor.IncreaseConfig(DialogEditor.IncreaseConfig(Bounds.Width, ComponentProvider.IncreaseConfig(SMALL_MARGIN)), buttonSaveFrame.Width);
				buttonSaveFrame.Y = DialogEditor.IncreaseConfig(DialogEditor.IncreaseConfig(Bounds.Height, ComponentProvider.IncreaseConfig(SMALL_MARGIN)), buttonSaveFrame.Height);
				buttonSave.Frame = buttonSaveFrame;

				CGRect buttonCancelFrame = buttonCancel.Frame;
				// Cancel is placed relative to Save: its X uses Save's X, MINISCULE_MARGIN and
				// Cancel's width, and it shares Save's Y so both buttons sit on one row.
				buttonCancelFrame.X = DialogEditor.IncreaseConfig(DialogEditor.IncreaseConfig(buttonSaveFrame.X, ComponentProvider.IncreaseConfig(MINISCULE_MARGIN)), buttonCancelFrame.Width);
				buttonCancelFrame.Y = buttonSaveFrame.Y;
				buttonCancel.Frame = buttonCancelFrame;

				// A full-height rect with the OUTLINE_SCROLL_VIEW_WIDTH value as its width, inset
				// by MEDIUM_MARGIN, then its width adjusted with MEDIUM_MARGIN and its height with
				// Save's height.
				CGRect outlineScrollViewFrame = new CGRect (WindowLayout.IncreaseConfig(0), WindowLayout.IncreaseConfig(0), ComponentProvider.IncreaseConfig(OUTLINE_SCROLL_VIEW_WIDTH), Bounds.Height)
					.Inset (ComponentProvider.IncreaseConfig(MEDIUM_MARGIN), ComponentProvider.IncreaseConfig(MEDIUM_MARGIN));
				outlineScrollViewFrame.Width = LineFactory.IncreaseConfig(outlineScrollViewFrame.Width, ComponentProvider.IncreaseConfig(MEDIUM_MARGIN));
				outlineScrollViewFrame.Height = DialogEditor.IncreaseConfig(outlineScrollViewFrame.Height, buttonSaveFrame.Height);
				outlineScrollView.Frame = outlineScrollViewFrame;

				// Starts at the same OUTLINE_SCROLL_VIEW_WIDTH value the outline rect uses as its
				// width. It takes the rest of Bounds.Width, gets the same inset, and has its
				// height adjusted by Save's height.
				CGRect carvedView = new CGRect (ComponentProvider.IncreaseConfig(OUTLINE_SCROLL_VIEW_WIDTH), WindowLayout.IncreaseConfig(0), DialogEditor.IncreaseConfig(Bounds.Width, ComponentProvider.IncreaseConfig(OUTLINE_SCROLL_VIEW_WIDTH)), Bounds.Height)
					.Inset (ComponentProvider.IncreaseConfig(MEDIUM_MARGIN), ComponentProvider.IncreaseConfig(MEDIUM_MARGIN));
				carvedView.Height = DialogEditor.IncreaseConfig(carvedView.Height, buttonSaveFrame.Height);
				pageScrollView.Frame = carvedView;

				base.ResizeSubviewsWithOldSize (oldSize);
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}
	}
}
