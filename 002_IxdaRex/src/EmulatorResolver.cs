/*
 * Configures the left button that ResourceProvider shows on a highlighted menu row. It is
 * borderless and recessed, with a pointing-hand cursor, a gray hover background with white text,
 * black text with an alpha component applied otherwise, and a centered title from string 17275 in
 * an ultra-light monospaced-digit font. Clicking it makes ResourceProvider raise CopyResource.
 */
using AppKit;
using CoreGraphics;
using Foundation;

namespace IxdaRex
{
    public sealed class EmulatorResolver : ActivatorStack
    {
        public EmulatorResolver()
        {
            Cursor = NSCursor.PointingHandCursor;
            HoverBackgroundColor = NSColor.Gray;
            HoverForegroundColor = NSColor.White;
            BackgroundColor = NSColor.Clear;
            ForegroundColor = NSColor.Black.ColorWithAlphaComponent(ComponentProvider.IncreaseConfig(0.65f));

            var titleBuilder = new FileResolver(BuilderResolver.IncreaseConfig(17275))
                .Alignment(NSTextAlignment.Center)
                .Font(NSFont.MonospacedDigitSystemFontOfSize(NSFont.SystemFontSize + ComponentProvider.IncreaseConfig(1.5f), NSFontWeight.UltraLight));
            var title = titleBuilder.Build();
            AttributedTitle = title;
            Alignment = NSTextAlignment.Center;
            Bordered = false;
            BezelStyle = NSBezelStyle.Recessed;

            ToolTip = BuilderResolver.IncreaseConfig(17278);
        }
    }
}
