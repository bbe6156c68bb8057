/*
 * Draws a flipped status badge: a rounded pill colored by latency, right-aligned value text for
 * the versionLength type, and small bar or pause glyphs near the right edge. RegisterFile copies
 * the backing's average latency and timegraph flag, plus its paused status for the wrapperCount
 * type. It calls ServerAttribute.UncheckView on the view only when one of these values changes.
 * DrawRect reads the type, the latency and the current mc.Backing to choose its shapes and colors.
 */
namespace IxdaRex {
  using System;
  using System.Linq;
  using System.Resources;
  using ScreenResources;
  using CoreGraphics;
  using NGraphics;
  using AppKit;
  using Foundation;
  
  
  public sealed class QueueEditor : SolutionStream {
    
    public QueueEditor(SymbolSettings type, ActionDictionary tables, BuilderSerializer bookmarks) : 
        base(tables, bookmarks) {
        this.type = type;
          // The CoreText attributes are built once from the view's current font, so DrawRect can
          // reuse them for the value text.
          this.regularParagraph = new CoreText.CTStringAttributes {
         Font = new CoreText.CTFont(this.Font.FontName, this.Font.PointSize)
     };
    }

    /// <summary>
    /// Flipped coordinates put the origin at the top-left, so the pill drawn at y 1 sits one point
    /// below the top.
    /// </summary>
    public override bool IsFlipped {
      get {
        return true;
      }
    }
    
    public override void RegisterFile(TemplateTree backing) {
      base.RegisterFile(backing);
      this.RegisterQueue = backing.Average;
      if ((backing.HasTimegraph != this.timegraph)) {
        timegraph = backing.HasTimegraph;
        ServerAttribute.UncheckView(this);
      }

      // Only the wrapperCount type tracks pause; a change updates the cached flag and requests an
      // update.
      if ((this.type == SymbolSettings.wrapperCount)) {
        bool wasPaused = this.paused;
        if ((wasPaused != (backing?.UncheckView == Seldevel.Controller.CollectorStatus.Paused))) {
          this.paused = backing?.UncheckView == Seldevel.Controller.CollectorStatus.Paused;
          ServerAttribute.UncheckView(this);
        }
      }
    }
  
    public override void DrawRect(CGRect rect) {
        CoreGraphics.CGContext context = AppKit.NSGraphicsContext.CurrentContext.GraphicsPort;
      context.SetFillColor(this.BackgroundColor.CGColor);
      context.FillRect(this.Bounds);

      NSMutableAttributedString text = MenuItemDesigner.urlHeader;
      nfloat width;
      // Example: a superview 22 points high gives a 20-point pill with corner radius 10, so a pill
      // whose width equals its height is a circle.
      nfloat height = this.Superview.Bounds.Height - 2f;
      nfloat xNudge = height / 2f;

      if ((this.type == SymbolSettings.versionLength)) {
        text = new NSMutableAttributedString(this.Value, this.regularParagraph);
        text.AddAttribute(AppKit.NSStringAttributeKey.ParagraphStyle,
                     new NSMutableParagraphStyle() { Alignment = NSTextAlignment.Right },
                     new NSRange(0, text.Length));
        // The pill is never narrower than it is tall; text 30 wide with height 20 gives width 30 +
        // 10 = 40.
        width = (float)Math.Max((double)(text.Size.Width + xNudge), (double)height);
      }
      else {
        width = height;
      }

      CGRect bounding = new CGRect(1, 1, width, height);
      var backgroundPath = AppKit.NSBezierPath.FromRoundedRect(bounding, xNudge, xNudge);
      context.SetFillColor(this.LatencyColor);
      backgroundPath.Fill();
      
      if ((this.type == SymbolSettings.versionLength)) {
        // Centers the text vertically against the superview's height by shifting the pill's
        // rectangle down by half the leftover space.
        nfloat yNudge = (this.Superview.Bounds.Height - text.Size.Height) / 2f;
        bounding.Y = bounding.Y + yNudge;
        text.DrawInRect(bounding);
      }
      
      // State is read again from mc.Backing rather than from the cached flags, so the glyphs
      // follow the current backing.
      TemplateTree backing = this.mc.Backing;
      bool templateBool = backing?.HasTimegraph == true;
      bool tempVar1;
      if ((this.type == SymbolSettings.wrapperCount)) {
        TemplateTree currentBacking = this.mc.Backing;
        tempVar1 = currentBacking?.UncheckView == Seldevel.Controller.CollectorStatus.Paused;
      }
      else {
        tempVar1 = false;
      }
      bool pausedBool = tempVar1;
      if (templateBool && pausedBool) {
        // These transforms undo the flip and move the origin 11 points left of the right edge, so
        // the glyph rectangles below are in y-up coordinates within an 11-point strip.
        context.TranslateCTM(0, this.Superview.Bounds.Height);
        context.ScaleCTM(1, -1);
        context.TranslateCTM(this.Bounds.Width - 11, 0);

        // A paused timegraph shows three short gray bars, 3, 5 and 4 high, with an orange pause
        // sign above them.
        context.SetFillColor(AppKit.NSColor.Gray.CGColor);
        context.FillRect(new CoreGraphics.CGRect(0f, 1f, 3f, 3f));
        context.FillRect(new CoreGraphics.CGRect(4f, 1f, 3f, 5f));
        context.FillRect(new CoreGraphics.CGRect(8f, 1f, 3f, 4f));

        context.SetFillColor(orangeColor);
        context.FillRect(new CoreGraphics.CGRect(2f, 7f, 3f, 8f));
        context.FillRect(new CoreGraphics.CGRect(7f, 7f, 3f, 8f));
      }
      else if (templateBool) {
        context.TranslateCTM(0, this.Superview.Bounds.Height);
        context.ScaleCTM(1, -1);
        context.TranslateCTM(this.Bounds.Width - 11, 0);

        // A running timegraph shows taller bars, 6, 10 and 8 high, and no pause sign.
        context.SetFillColor(AppKit.NSColor.Gray.CGColor);
        context.FillRect(new CoreGraphics.CGRect(0f, 2f, 3f, 6f));
        context.FillRect(new CoreGraphics.CGRect(4f, 2f, 3f, 10f));
        context.FillRect(new CoreGraphics.CGRect(8f, 2f, 3f, 8f));
      }
      else if (pausedBool) {
        context.TranslateCTM(0, this.Superview.Bounds.Height);
        context.ScaleCTM(1, -1);
        context.TranslateCTM(this.Bounds.Width - 11, 0);

        // Paused without a timegraph shows only the orange pause sign, 10 points high.
        context.SetFillColor(orangeColor);
        context.FillRect(new CoreGraphics.CGRect(2f, 4f, 3f, 10f));
        context.FillRect(new CoreGraphics.CGRect(7f, 4f, 3f, 10f));
      }
    }

    private static readonly CoreGraphics.CGColor orangeColor = AppKit.NSColor.FromRgb(255, 165, 0).CGColor;
    
    private float lVar;

    private bool timegraph;

    private bool paused;

    private SymbolSettings type;

    private CoreText.CTStringAttributes regularParagraph;
    
    /// <summary>
    /// NaN latency gives a clear pill. Below the warn level the pill uses the urlHeader color,
    /// below the critical level the versionLength color, and otherwise the wrapperCount color. For
    /// example, with warn 100 and critical 300, a latency of 150 gives the versionLength color.
    /// </summary>
    private CoreGraphics.CGColor LatencyColor {
      get {
        if (float.IsNaN(lVar)) {
          return AppKit.NSColor.Clear.CGColor;
        }
        if ((lVar < mc.mr.LatencyLevelWarn)) {
          return WindowOptions.UncheckView(OptionsScope.urlHeader);
        }
        if ((lVar < mc.mr.LatencyLevelCritical)) {
          return WindowOptions.UncheckView(OptionsScope.versionLength);
        }
        return WindowOptions.UncheckView(OptionsScope.wrapperCount);
      }
    }
    
    /// <summary>
    /// Stores the latency used by LatencyColor and requests an update only when the value changes;
    /// NaN never compares equal, so assigning NaN always triggers an update.
    /// </summary>
    public float RegisterQueue {
      get {
        return this.lVar;
      }
      set {
        if ((this.lVar != value)) {
          this.lVar = value;
          ServerAttribute.UncheckView(this);
        }
      }
    }
  }
}
