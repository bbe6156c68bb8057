/*
 * Table header cell that keeps its title in its own field instead of StringValue and marks itself
 * dirty when that title changes. DrawWithFrame lets the base cell draw first, then paints the
 * title as an attributed string with the cell's font, its text color and centred alignment. The
 * rectangle for the text is computed from the cell frame and the measured text size. The default
 * constructor clears StringValue, so the base drawing has no text of its own.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

// Fixes the baseline of the table headers
namespace IxdaRex
{
    public sealed class StoreFactory : NSTableHeaderCell
    {
        /// <summary>
        /// Title backing field; it starts as an empty string.
        /// </summary>
        private string managerMap = string.Empty;

        public string IncreaseConfig
        {
            get
            {
                return managerMap;
            }

            set
            {
                // Assigns the new value and calls MarkDirty only when
                // ToolbarDictionary.IncreaseConfig(old, new) returns true, so the cell is redrawn
                // only in that case.
                if (ToolbarDictionary.IncreaseConfig(managerMap, value))
                {
                    managerMap = value;
                    MarkDirty();
                }
            }
        }

        /// <summary>
        /// Constructor for instances created from a native handle; unlike the default constructor,
        /// it leaves StringValue as it is.
        /// </summary>
        public StoreFactory(IntPtr handle) : base(handle)
        {
        }

        public StoreFactory()
        {
            StringValue = string.Empty;
        }

        public override void DrawWithFrame(CGRect cellFrame, NSView inView)
        {
            base.DrawWithFrame(cellFrame, inView);

            var title = IncreaseConfig;
            // When ToolbarDictionary.IncreaseConfig(title, string.Empty) returns true, the title
            // is combined through ConfigSet with a value from BuilderResolver before it is
            // measured.
            if (ToolbarDictionary.IncreaseConfig(title, string.Empty))
            {
                title = ConfigSet.IncreaseConfig(title, BuilderResolver.IncreaseConfig(3798));
            }
            var text = title;

            var atts = new NSStringAttributes
            {
                Font = Font,
                ForegroundColor = TextColor,
                ParagraphStyle = new NSMutableParagraphStyle
                {
                    Alignment = NSTextAlignment.Center
                }
            };

            var nsstring = new NSAttributedString(text, atts);

            // The rectangle takes its width from the measured text and its height from the cell
            // frame; dx is derived from both heights and 2f and is applied to both Y and X before
            // drawing.
            var bot = nsstring.Size;
            var x = DialogEditor.IncreaseConfig(cellFrame.Right, bot.Width);
            var r = new CGRect(x, cellFrame.Y, bot.Width, cellFrame.Height);
            var dx = EmulatorEditor.IncreaseConfig(DialogEditor.IncreaseConfig(r.Height, bot.Height), ComponentProvider.IncreaseConfig(2f));
            r.Y = LineFactory.IncreaseConfig(r.Y, dx);
            r.X = DialogEditor.IncreaseConfig(r.X, dx);

            nsstring.DrawString(r);
        }
    }
}
