/*
 * A flipped container view that stacks an optional bold title above a content view and lays out
 * its buttons right-aligned in a row near the bottom.
 */
using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using Foundation;

namespace IxdaRex
{
    public sealed class ServerStack : NSView
    {
        private static float margin;
        private static float spacing;

        public override bool IsFlipped => true;

        public NSTextView TitleView { get; private set; }

        private List<NSButton> buttons = new List<NSButton>();

        public ServerStack(NSView content, string title)
        {
            if (!string.IsNullOrEmpty(title))
            {
                TitleView = new NSTextView();
                TitleView.BackgroundColor = NSColor.Clear;
                TitleView.Value = title;
                TitleView.Editable = false;
                TitleView.TextStorage.ApplyFontTraits(NSFontTraitMask.Bold, new NSRange(0, TitleView.Value.Length));
                TitleView.Frame = new CGRect(10, 10, content.Frame.Width, 22);

                CGRect frame = content.Frame;
                // The content moves down to start under the title. The title sits at y 10 with
                // height 22, so the content starts at y 32.
                frame.Y = TitleView.Frame.Bottom;
                content.Frame = frame;

                AddSubview(TitleView);
            }

            AddSubview(content);

            Frame = new CGRect(0, 0, content.Frame.Width, content.Frame.Bottom - 25 - 10);
        }

        public override void ResizeSubviewsWithOldSize(CGSize oldSize)
        {
            Layout();
        }

        public override void Layout()
        {
            // Because the view is flipped, top is measured down from the top edge, which leaves a
            // 25-point button row with 10 points below it.
            nfloat top = Frame.Height - 25 - 10;
            nfloat right = Bounds.Width;

            // Buttons are placed from the last one leftward, each 10 points left of the previous
            // one. In a 400-wide view, widths 80 then 60 give x 310 then 240.
            for (int i = buttons.Count - 1; i >= 0; i--)
            {
                buttons[i].SizeToFit();

                nfloat width = buttons[i].Bounds.Width;

                buttons[i].Frame = new CGRect(right - 10 - width, top, width, 25);
                right = buttons[i].Frame.Left;
            }
        }
    }
}
