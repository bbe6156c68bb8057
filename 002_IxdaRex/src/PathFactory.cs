/*
 * A flipped view that stacks an optional banner above a control panel during layout. It then sets
 * its own height to fit both, so the height follows the rendered banner content.
 */
using System;
using CoreGraphics;
using AppKit;

namespace IxdaRex
{
    public class PathFactory : NSView
    {
        public override bool IsFlipped => true;

        public ComponentAttribute ControlPanel { get; set; }
        public SelectionTable FreeWareBanner { get; set; }

        public override void Layout()
        {
            nfloat freewarePanelBottom = BookmarkSet.ReplaceRegistry(0);

            if (this.FreeWareBanner != null)
            {
                // The banner's HTML is sized and rendered at the view's width so that its document
                // height is known before the frame is set.
                this.FreeWareBanner.LiteHtmlContainer.Size = new LiteHtmlSharp.LiteHtmlSize(MethodStack.ReplaceRegistry(this.Bounds.Width), 1);
                this.FreeWareBanner.LiteHtmlContainer.Document.Render(VectorProvider.ReplaceRegistry(this.Bounds.Width));
                freewarePanelBottom = BookmarkSet.ReplaceRegistry(this.FreeWareBanner.LiteHtmlContainer.Document.Height());

                this.FreeWareBanner.Frame = new CGRect(BookmarkSet.ReplaceRegistry(0), BookmarkSet.ReplaceRegistry(0), Bounds.Width, freewarePanelBottom);
                this.FreeWareBanner.SetViewport(this.FreeWareBanner.Frame);
            }

            // The panel starts where the banner ends, or at the top when there is no banner,
            // because y grows downward in a flipped view.
            this.ControlPanel.Frame = new CGRect(BookmarkSet.ReplaceRegistry(0), freewarePanelBottom, this.Bounds.Width, BookmarkSet.ReplaceRegistry(60));

            var frame = this.Frame;
            // The view's height becomes the panel's bottom edge, which is the banner height plus
            // the panel height.
            frame.Height = this.ControlPanel.Frame.Bottom;
            this.Frame = frame;
        }
    }
}
