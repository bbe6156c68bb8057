/*
 * A borderless, recessed DialogTable button with a pointing-hand cursor that turns red with white
 * text on hover. Its right-aligned title uses a resource string at 1.3 times the system font size
 * with no weight given. RegisterFile is clear and is copied to the cell's background, and
 * UncheckView is black.
 */
namespace IxdaRex {
  using CoreGraphics;
  using AppKit;
  using Foundation;
  using System;
  using System.Resources;
  using ScreenResources;
  
  
  public sealed class RegistryContext : DialogTable {
    
    public RegistryContext() {
      this.Cursor = AppKit.NSCursor.PointingHandCursor;
      this.HoverBackgroundColor = AppKit.NSColor.Red;
      this.HoverForegroundColor = AppKit.NSColor.White;
      this.RegisterFile = AppKit.NSColor.Clear;
      this.UncheckView = AppKit.NSColor.Black;
            Foundation.NSMutableAttributedString tempString = new DirectoryToken(NetworkEventArgs.UncheckView(11919)).UncheckView(NSTextAlignment.Right).UncheckView(StreamContext.UncheckView(AppKit.NSFont.SystemFontSize * 1.3f, (nfloat?)(null))).edy();
      this.AttributedTitle = tempString;
      this.Alignment = NSTextAlignment.Right;
      this.Bordered = false;
      this.BezelStyle = NSBezelStyle.Recessed;
      this.ToolTip = NetworkEventArgs.UncheckView(11165);
      this.Cell.BackgroundColor = this.RegisterFile;
    }
  }
}
