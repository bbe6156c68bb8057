using System;
using AppKit;
using CoreGraphics;

namespace IxdaRex
{
	/// <summary>
	/// Lays out a NodeManager inside a borderless scroll view in a left column, a page scroll view
	/// filling the rest, and Save and Cancel buttons in the bottom-right corner. The constructor
	/// only creates the subviews; ResizeSubviewsWithOldSize places them.
	/// </summary>
	public sealed class ToolbarConverter : NSView
	{
		NodeManager outlineView;
		NSScrollView pageScrollView;
		NSScrollView idHeader;

		public ToolbarConverter()
		{
			OutlineView = new NodeManager();
			idHeader = new NSScrollView();
			idHeader.BorderType = NSBorderType.NoBorder;
			idHeader.DocumentView = OutlineView;
			idHeader.AutoresizesSubviews = true;
			AddSubview(idHeader);

			PageScrollView = new NSScrollView();
			PageScrollView.DrawsBackground = false;

			AddSubview(PageScrollView);

			ButtonCancel = new NSButton();
			ButtonCancel.Title = LocalizationResources.Strings.DialogCancelButton;
			ButtonCancel.BezelStyle = NSBezelStyle.RegularSquare;
			ButtonCancel.SizeToFit();
			// Negative insets grow the fitted frame by 6 points on each side horizontally and 2
			// vertically.
			ButtonCancel.Frame = ButtonCancel.Frame.Inset(-6, -2);
			ButtonCancel.Activated += OnCancelActivated;

			AddSubview(ButtonCancel);

			ButtonSave = new NSButton();
			ButtonSave.Title = LocalizationResources.Strings.DialogSaveButton;
			ButtonSave.BezelStyle = NSBezelStyle.RegularSquare;
			ButtonSave.SizeToFit();
			// Save copies Cancel's enlarged frame, so both buttons share one size.
			ButtonSave.Frame = ButtonCancel.Frame;
			ButtonSave.Activated += OnSaveActivated;

			AddSubview(ButtonSave);
		}

		public override bool IsFlipped
		{
			get
			{
				// Flipped coordinates put the origin at the top-left, so Y grows downward.
				return true;
			}
		}

		public NodeManager OutlineView
		{
			get { return outlineView; }
			private set { outlineView = value; }
		}

		public NSScrollView PageScrollView
		{
			get { return pageScrollView; }
			private set { pageScrollView = value; }
		}

		public NSButton ButtonCancel
		{
			get;
			private set;
		}

		public NSButton ButtonSave
		{
			get;
			private set;
		}

		private void OnCancelActivated(object sender, EventArgs e)
		{
		}

		private void OnSaveActivated(object sender, EventArgs e)
		{
		}

		public override void ResizeSubviewsWithOldSize(CGSize oldSize)
		{
			var saveBounds = ButtonSave.Frame;
			// Save sits 7 points from the right and bottom edges; e.g. 600x400 bounds with an
			// 80x30 button give X 513, Y 363.
			saveBounds.X = Bounds.Width - 7 - saveBounds.Width;
			saveBounds.Y = Bounds.Height - 7 - saveBounds.Height;
			ButtonSave.Frame = saveBounds;

			var cancelFrame = ButtonCancel.Frame;
			cancelFrame.X = saveBounds.X - 3.5f - cancelFrame.Width;
			cancelFrame.Y = saveBounds.Y;
			ButtonCancel.Frame = cancelFrame;

			// A 170-wide column inset by 14 gives width 142, widened back to 156; the height also
			// loses the button height.
			var treeFrame = new CGRect(0, 0, 170, Bounds.Height).Inset(14, 14);
			treeFrame.Width = treeFrame.Width + 14;
			treeFrame.Height = treeFrame.Height - saveBounds.Height;
			idHeader.Frame = treeFrame;

			// The page area starts at X 184 after the inset.
			var pageFrame = new CGRect(170, 0, Bounds.Width - 170, Bounds.Height).Inset(14, 14);
			pageFrame.Height = pageFrame.Height - saveBounds.Height;
			PageScrollView.Frame = pageFrame;

			base.ResizeSubviewsWithOldSize(oldSize);
		}
	}
}
