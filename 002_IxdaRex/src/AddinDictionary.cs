/*
 * Stacks a supplied content view above a strip of buttons aligned to the right edge. The
 * constructor adds the content view and sizes the frame to leave one button row below it.
 * IncreaseConfig(actions) replaces all buttons with one per action, and each button's
 * ButtonHandler runs that action when it is clicked. Layout, which also runs after resizing,
 * places the buttons from right to left in that strip. Exceptions raised in layout and in handlers
 * go to ProcessSite.Instance.IncreaseConfig instead of propagating.
 */
using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using Foundation;

namespace IxdaRex
{
    public sealed class AddinDictionary : NSView
    {
        /// <summary>
        /// Together with ButtonMargin, this adds 35 points below the content view for the button
        /// row.
        /// </summary>
        private static float ButtonHeight = 25;
        private static float ButtonMargin = 10;

        List<NSButton> buttons = new List<NSButton>();

        public AddinDictionary(NSView contentView, string text)
        {
            AddSubview(contentView);
            // Example: content 400 wide whose frame ends at y=200 gives a 400 by 235 frame.
            Frame = new CGRect(0, 0, contentView.Frame.Width, contentView.Frame.Bottom + ButtonHeight + ButtonMargin);
        }

        /// <summary>
        /// Returning true puts the origin at the top-left, so the content view sits at the top and
        /// the button row goes at the bottom.
        /// </summary>
        public override bool IsFlipped
        {
            get
            {
                try {
                    return true;
                }
                catch (Exception exception) {
                    ProcessSite.Instance.IncreaseConfig(exception);
                }

                return false;
            }
        }

        /// <summary>
        /// Old buttons are removed first so repeated calls never stack duplicates, and an empty
        /// list leaves no buttons.
        /// </summary>
        public void IncreaseConfig(List<FormEventArgs> actions)
        {
            foreach (var oldButton in buttons)
                oldButton.RemoveFromSuperview();

            buttons.Clear();

            foreach (var action in actions) {
                // Each button gets its own handler object holding its own action, so clicks run
                // the matching action.
                var handler = new ButtonHandler {
                    Action = action
                };

                var button = new NSButton();
                button.Title = handler.Action.managerMap;
                button.BezelStyle = NSBezelStyle.RegularSquare;
                button.Activated += handler.OnActivated;
                buttons.Add(button);
                AddSubview(button);
            }

            // Layout is called right away so new buttons are positioned without waiting for a
            // resize.
            Layout();
        }

        public override void ResizeSubviewsWithOldSize(CGSize oldSize)
        {
            try {
                Layout();
            }
            catch (Exception exception) {
                ProcessSite.Instance.IncreaseConfig(exception);
            }
        }

        public override void Layout()
        {
            try {
                // Example: frame height 235 gives top 200, just below the content view.
                nfloat top = Frame.Height - ButtonHeight - ButtonMargin;
                nfloat right = Bounds.Width;

                // Walking from the last button puts the last action rightmost. Each button sits 10
                // points left of the previous one, for example in a 400-wide view widths 80 then
                // 60 give x=310 then x=240.
                for (int i = buttons.Count - 1; i >= 0; --i) {
                    buttons[i].SizeToFit();
                    nfloat width = buttons[i].Bounds.Width;
                    buttons[i].Frame = new CGRect(right - ButtonMargin - width, top, width, ButtonHeight);
                    right = buttons[i].Frame.Left;
                }
            }
            catch (Exception exception) {
                ProcessSite.Instance.IncreaseConfig(exception);
            }
        }

        sealed class ButtonHandler
        {
            public FormEventArgs Action;

            public void OnActivated(object sender, EventArgs e)
            {
                try {
                    // Failures in the action are reported here rather than thrown back into the
                    // button's event dispatch.
                    Action.asc.Invoke();
                }
                catch (Exception exception) {
                    ProcessSite.Instance.IncreaseConfig(exception);
                }
            }
        }
    }
}
