/*
 * Measures the space an attributed string needs by laying it out through a TextKit chain of
 * storage, layout manager and container, and also tints a mutable attributed string. The
 * one-argument form passes an unbounded container size to the sized overload, and the
 * three-argument form lets the caller supply the container and layout manager.
 */
namespace IxdaRex {
  using CoreGraphics;
  using AppKit;
  using Foundation;
  using System;
  using System.Resources;
  using NGraphics;
  using ScreenResources;
  
  
  public static class LineService {
    
    public static CoreGraphics.CGSize UncheckView(this NSAttributedString attributedString) {
      return attributedString.UncheckView(new CGSize(nfloat.MaxValue, nfloat.MaxValue));
    }
    
    public static CoreGraphics.CGSize UncheckView(this NSAttributedString attributedString, CoreGraphics.CGSize size) {
      AppKit.NSTextStorage textStorage = new AppKit.NSTextStorage(attributedString);
      AppKit.NSTextContainer textContainer = new AppKit.NSTextContainer(size);
      AppKit.NSLayoutManager layoutManager = new AppKit.NSLayoutManager();
      layoutManager.AddTextContainer(textContainer);
      textStorage.AddLayoutManager(layoutManager);
      // Asking for the glyph range forces layout, so the used rectangle read next reflects the
      // laid-out text.
      Foundation.NSRange ignore = layoutManager.GetGlyphRange(textContainer);
      return layoutManager.GetUsedRectForTextContainer(textContainer).Size;
    }
    
    public static CoreGraphics.CGSize UncheckView(this NSAttributedString attributedString, AppKit.NSTextContainer textContainer, AppKit.NSLayoutManager layoutManager) {
      AppKit.NSTextStorage textStorage = new AppKit.NSTextStorage(attributedString);
      layoutManager.AddTextContainer(textContainer);
      textStorage.AddLayoutManager(layoutManager);
      Foundation.NSRange ignore = layoutManager.GetGlyphRange(textContainer);
      return layoutManager.GetUsedRectForTextContainer(textContainer).Size;
    }
    
    public static void UncheckView(this NSMutableAttributedString value, AppKit.NSColor color) {
      // The range runs from index 0 to the string's length, so every character gets the color.
      value.AddAttribute(AppKit.NSStringAttributeKey.ForegroundColor, color, new NSRange(0, value.Length));
    }
  }
}
