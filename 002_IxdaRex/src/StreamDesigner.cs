/*
 * Provides a display-only text view for table rows. It cannot be selected or edited, has a
 * transparent background, adds a 3-point inset, and truncates long text with a trailing ellipsis.
 */
using AppKit;
using CoreGraphics;

namespace IxdaRex
{
    public sealed class StreamDesigner : NSTextView
    {
        public StreamDesigner()
        {
            Selectable = false;
            Editable = false;
            TextContainerInset = new CGSize(3, 3);
            MinSize = new CGSize(0, 20);
            BackgroundColor = NSColor.Clear;
            DrawsBackground = false;
            VerticallyResizable = false;
            TextContainer.WidthTracksTextView = true;
            DefaultParagraphStyle = new NSMutableParagraphStyle()
            {
                LineBreakMode = NSLineBreakMode.TruncatingTail
            };
        }

        /// <summary>
        /// Returning null makes the view invisible to mouse hit testing, so clicks fall through to
        /// the row and table underneath.
        /// </summary>
        public override NSView HitTest(CGPoint aPoint)
        {
            return null;
        }
    }
}
