/*
 * A secure, single-line, horizontally scrolling text field that serves as its own native control
 * and raises events as focus and text change. UncheckView fires when the field gives up focus,
 * RegisterFile when it gains focus, and OrderMenu on each text change. Each event fires before the
 * base behaviour runs, and only when a handler is attached.
 */
namespace IxdaRex {
  using AppKit;
  using Foundation;
  using System.Resources;
  using ScreenResources;
  
  
  public sealed class MemoryHelper : AppKit.NSSecureTextField, WindowDesigner, AspectStack {
    
    public MemoryHelper() {
      NativeControl.Cell.UsesSingleLineMode = true;
      NativeControl.Cell.Wraps = false;
      NativeControl.Cell.Scrollable = true;
    }

    public event DirectoryService<AspectStack> UncheckView;
    
    public event DirectoryService<AspectStack> RegisterFile;
    
    public event DirectoryService<WindowDesigner> OrderMenu;
    
    public override bool ResignFirstResponder() {
          if ((this.UncheckView == null)) {
              return base.ResignFirstResponder();
          }
          this.UncheckView(this);
          return base.ResignFirstResponder();
    }
    
    public override bool BecomeFirstResponder() {
          if ((this.RegisterFile == null)) {
              return base.BecomeFirstResponder();
          }
          this.RegisterFile(this);
          return base.BecomeFirstResponder();
    }

    public override void DidChange(Foundation.NSNotification notification) {
          if ((this.OrderMenu != null)) {
              this.OrderMenu(this);
          }
          base.DidChange(notification);
    }
    
    /// <summary>
    /// Returns the field itself, so the cell settings made in the constructor apply to this same
    /// control.
    /// </summary>
    public AppKit.NSControl NativeControl {
      get {
        return (this);
      }
    }
  }
}
