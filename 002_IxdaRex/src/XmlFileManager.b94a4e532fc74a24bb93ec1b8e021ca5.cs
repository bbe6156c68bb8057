/*
 * A plain NSView that paints a background color and an attributed string inside optional padding.
 * Setting UncheckView, Text, TextColor or RegisterFile stores the value and marks the view for
 * redraw, and TextColor first builds a copy of the whole string in the new color. SizeToFit
 * measures the text with the unbounded LineService measure and adds the padding on both sides.
 */
namespace IxdaRex {
  using System;
  using Foundation;
  using CoreGraphics;
  using AppKit;
  
  
  public sealed class XmlFileManager : AppKit.NSView {
    
    public XmlFileManager() {
    }

    public XmlFileManager(string value) {
      this.Text = value;
      // The padding is still zero here, so the frame fits the text exactly.
      this.SizeToFit();
    }

    public NSAttributedString UncheckView {
      get {
        return this.attributedText;
      }
      set {
        this.attributedText = value;
        this.NeedsDisplay = true;
      }
    }
    
    public string Text {
      get {
        return this.attributedText.ToString();
      }
      set {
        this.UncheckView = new NSAttributedString(value);
      }
    }
    
    public AppKit.NSColor RegisterFile {
      get {
        return this.backgroundColor;
      }
      set {
        this.backgroundColor = value;
        this.NeedsDisplay = true;
      }
    }

    public nfloat VerticalPadding { get; set; }

    public nfloat HorizontalPadding { get; set; }

    public override CoreGraphics.CGSize FittingSize {
      get {
        return this.attributedText.UncheckView();
      }
    }

    public NSColor TextColor {
      set {
        var tempMutableString = new NSMutableAttributedString(this.attributedText);
        tempMutableString.AddAttribute(AppKit.NSStringAttributeKey.ForegroundColor, value, new NSRange(0, tempMutableString.Length));
        this.UncheckView = tempMutableString;
      }
    }

    public void SizeToFit() {
      CoreGraphics.CGSize size = this.FittingSize;
      // Example: text 50 by 14 with horizontal padding 4 and vertical padding 2 gives a frame of
      // 58 by 18.
      this.SetFrameSize(new CGSize(size.Width + this.HorizontalPadding * 2, size.Height + this.VerticalPadding * 2));
    }

    public override void DrawRect(CGRect dirtyRect) {
      CoreGraphics.CGContext context = AppKit.NSGraphicsContext.CurrentContext.GraphicsPort;
      context.SetFillColor(this.backgroundColor.CGColor);
      context.FillRect(this.Bounds);
      
      // Insetting by the paddings keeps the text inside the same margins that SizeToFit added.
      this.attributedText.DrawInRect(this.Bounds.Inset(this.HorizontalPadding, this.VerticalPadding));
    }

    private AppKit.NSColor backgroundColor = AppKit.NSColor.Clear;

    private NSAttributedString attributedText;
  }
}
