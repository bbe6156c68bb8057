/*
 * A split view that, after each base resize, sets the first pane back to 50 points wide and the
 * second pane to 365, and places the second pane just after the divider.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Seldevel.PacketGenerator;

namespace IxdaRex
{
    public sealed class AddinStream : NSSplitView
    {
        public static float Metric;

        public AddinStream () : base()
        {
        }

        /// <summary>
        /// Handles the resize subviews with old size.
        /// </summary>
        /// <param name="oldSize">Old size.</param>
        public override void ResizeSubviewsWithOldSize (CGSize oldSize)
        {
            base.ResizeSubviewsWithOldSize (oldSize);

            // With fewer than two subviews the layout is left as the base produced it.
            if (Subviews.Length > 1) {
                // The origin moves only when the width differs. For example, a first pane of 80 is
                // cut to 50 and the second pane then starts at 50 plus DividerThickness.
                if (Subviews [0].Frame.Width != (nfloat)50f) {
                    Subviews [0].SetFrameSize (new CGSize ((nfloat)50f, Subviews [0].Frame.Height));
                    Subviews [1].SetFrameOrigin (new CGPoint ((nfloat)50f + DividerThickness, Subviews [1].Frame.Y));
                }
                if (Subviews [1].Bounds.Width != (nfloat)365) {
                    Subviews [1].SetFrameSize (new CGSize ((nfloat)365, Subviews [1].Frame.Height));
                }
            }
        }
    }
}
