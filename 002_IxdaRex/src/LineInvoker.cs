/*
 * A flipped NSView that lays out a settings-style page. It has a fixed 170-point outline column on
 * the left, a scrolling content area on the right, and Save and Cancel buttons in the bottom-right
 * corner. The constructor creates the views and sizes the buttons once. ResizeSubviewsWithOldSize
 * then places every frame from the current bounds on each resize. Because Y grows downward here,
 * subtracting heights from Bounds.Height moves frames to the bottom.
 */
using System;
using AppKit;
using CoreGraphics;
using LocalizationResources;

namespace IxdaRex
{
    public sealed class LineInvoker : NSView
    {
        /// <value>The outline view.</value>
        public WindowSettings OutlineView { get; private set; }

        /// <summary>
        /// Gets its scroll view.
        /// </summary>
        /// <value>The page scroll view.</value>
        public NSScrollView PageScrollView { get; private set; }

        /// <value>The button cancel.</value>
        public NSButton ButtonCancel { get; private set; }

        /// <value>The button save.</value>
        public NSButton ButtonSave { get; private set; }

        /// <summary>
        /// Wraps OutlineView as its document view, and only this class positions it.
        /// </summary>
        private NSScrollView outlineScrollView;

        public LineInvoker()
        {
            OutlineView = new WindowSettings();

            // wrap the outline view into a ScrollView
            this.outlineScrollView = new NSScrollView();
            this.outlineScrollView.BorderType = NSBorderType.NoBorder;
            this.outlineScrollView.DocumentView = OutlineView;
            this.outlineScrollView.AutoresizesSubviews = true;
            this.AddSubview(this.outlineScrollView);

            // add scroll view to wrap the main page
            PageScrollView = new NSScrollView
                                  {
                                      DrawsBackground = false
                                  };
            AddSubview(PageScrollView);

            ButtonCancel = new NSButton { Title = Strings.DialogCancelButton, BezelStyle = NSBezelStyle.RegularSquare };
            ButtonCancel.SizeToFit();
            // Negative insets grow the fitted frame by 6 points on each horizontal side and 2 on
            // each vertical side, so a 60x21 fit becomes 72x25.
            ButtonCancel.Frame = ButtonCancel.Frame.Inset(-6, -2);
            ButtonCancel.Activated += ButtonCancel__OnActivated;
            AddSubview(ButtonCancel);

            ButtonSave = new NSButton { Title = Strings.DialogSaveButton, BezelStyle = NSBezelStyle.RegularSquare };
            ButtonSave.SizeToFit();
            // Save takes Cancel's padded frame, replacing its own fitted size, so both buttons are
            // the same size whatever their titles.
            ButtonSave.Frame = ButtonCancel.Frame;
            ButtonSave.Activated += ButtonSave_OnActivated;
            AddSubview(ButtonSave);
        }

        /// <summary>
        /// A top-left origin is what the bottom-anchored layout arithmetic in
        /// ResizeSubviewsWithOldSize assumes.
        /// </summary>
        public override Boolean IsFlipped
        {
            get { return true; }
        }

        private void ButtonCancel__OnActivated(Object sender, EventArgs eventArgs)
        {
        }

        private void ButtonSave_OnActivated(Object sender, EventArgs eventArgs)
        {
        }

        public override void ResizeSubviewsWithOldSize(CGSize oldSize)
        {
            // Layout save button
            var saveButtonFrame = ButtonSave.Frame;
            // The margins are 7 points from the right and bottom edges: with 600x400 bounds and a
            // 72x25 button, X is 521 and Y is 368.
            saveButtonFrame.X = this.Bounds.Width - 7f - saveButtonFrame.Width;
            saveButtonFrame.Y = this.Bounds.Height - 7f - saveButtonFrame.Height;
            ButtonSave.Frame = saveButtonFrame;

            // Layout cancel button
            var cancelButtonFrame = ButtonCancel.Frame;
            // Cancel sits on Save's row, 3.5 points to its left: with the numbers above, 521 - 3.5
            // - 72 gives 445.5.
            cancelButtonFrame.X = saveButtonFrame.X - 3.5f - cancelButtonFrame.Width;
            cancelButtonFrame.Y = saveButtonFrame.Y;
            ButtonCancel.Frame = cancelButtonFrame;

            // Layout wrapper for outline view
            var outlineViewScrollViewFrame = new CGRect(0, 0, 170f, this.Bounds.Height).Inset(14f, 14f);
            outlineViewScrollViewFrame.Width = outlineViewScrollViewFrame.Width - 14f;
            outlineViewScrollViewFrame.Height = outlineViewScrollViewFrame.Height - saveButtonFrame.Height;
            this.outlineScrollView.Frame = outlineViewScrollViewFrame;

            // Layout ScrollView (which wraps the main content)
            var pageSegueContainerFrame = new CGRect(170f, 0, this.Bounds.Width - 170f, this.Bounds.Height).Inset(14f, 14f);
            pageSegueContainerFrame.Height = pageSegueContainerFrame.Height - saveButtonFrame.Height;
            PageScrollView.Frame = pageSegueContainerFrame;

            base.ResizeSubviewsWithOldSize(oldSize);
        }
    }
}
