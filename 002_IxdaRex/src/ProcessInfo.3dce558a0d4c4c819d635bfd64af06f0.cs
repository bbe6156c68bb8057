/*
 * A borderless, recessed DialogTable button with a pointing-hand cursor that turns gray with white
 * text on hover. Its right-aligned title is an ultra-light resource string at 1.5 times the system
 * font size, and its tool tip comes from the same resource lookup. RegisterFile is set to clear
 * and UncheckView to black at 65 percent alpha.
 */
namespace IxdaRex {
  using CoreGraphics;
  using AppKit;
  using Foundation;
  using System;
  using System.Resources;
  using ScreenResources;
  
  
  public sealed class ProcessInfo : DialogTable {
    
    public ProcessInfo() {
      this.Cursor = AppKit.NSCursor.PointingHandCursor;
      this.HoverBackgroundColor = AppKit.NSColor.Gray;
      this.HoverForegroundColor = AppKit.NSColor.White;
      this.RegisterFile = AppKit.NSColor.Clear;
      this.UncheckView = AppKit.NSColor.Black.ColorWithAlphaComponent(0.65f);
            Foundation.NSMutableAttributedString tempString = new DirectoryToken(NetworkEventArgs.UncheckView(11922)).UncheckView(NSTextAlignment.Right).UncheckView(StreamContext.UncheckView(AppKit.NSFont.SystemFontSize * 1.5f, (nfloat?)AppKit.NSFontWeight.UltraLight)).edy();
      this.AttributedTitle = tempString;
      this.Alignment = NSTextAlignment.Right;
      this.Bordered = false;
      this.BezelStyle = NSBezelStyle.Recessed;
      this.ToolTip = NetworkEventArgs.UncheckView(11925);
    }
  }
}
