/*
 * Configures the right button of a highlighted ResourceProvider row. It is borderless and
 * recessed, with a pointing-hand cursor, a red hover background with white text, black text
 * otherwise, and a centered title from string 17272 in a regular monospaced-digit font. Clicking
 * it makes ResourceProvider raise RebuildControl.
 */
using AppKit;
using CoreGraphics;
using Foundation;

namespace IxdaRex
{
    public sealed class WindowStack : ActivatorStack
    {
        public WindowStack()
        {
            Cursor = NSCursor.PointingHandCursor;
            HoverBackgroundColor = NSColor.Red;
            HoverForegroundColor = NSColor.White;
            BackgroundColor = NSColor.Clear;
            ForegroundColor = NSColor.Black;

            var titleBuilder = new FileResolver(BuilderResolver.IncreaseConfig(17272))
                .Alignment(NSTextAlignment.Center)
                .Font(NSFont.MonospacedDigitSystemFontOfSize(NSFont.SystemFontSize + ComponentProvider.IncreaseConfig(1.3f), NSFontWeight.Regular));
            var title = titleBuilder.Build();
            AttributedTitle = title;
            Alignment = NSTextAlignment.Center;
            Bordered = false;
            BezelStyle = NSBezelStyle.Recessed;

            ToolTip = BuilderResolver.IncreaseConfig(16518);

            Cell.BackgroundColor = BackgroundColor;
        }
    }
}
