/*
 * Extension methods that move, resize, enable and set tool tips on an AspectStack by acting on its
 * NativeControl, cast to NSView where frame or tool-tip members are needed. The overloads differ
 * only in parameter types: one double sets the width and two set the origin, while a bool sets
 * enabled and a string sets the tool tip.
 */
namespace IxdaRex {
    using System.Runtime.CompilerServices;
    using CoreGraphics;
    using AppKit;
    using Foundation;
    using System.Resources;
    using NGraphics;
    using ScreenResources;
    
    
    public static class DiskInfo {
        
        public static void UncheckView(this AspectStack view, double x, double y) {
            ((AppKit.NSView)(view.NativeControl)).SetFrameOrigin(new CoreGraphics.CGPoint(x, y));
        }
        
        /// <summary>
        /// Only the width changes; the current frame height is read back and kept.
        /// </summary>
        public static void UncheckView(this AspectStack view, double width) {
            ((AppKit.NSView)(view.NativeControl)).SetFrameSize(new CoreGraphics.CGSize(width, (double)((AppKit.NSView)(view.NativeControl)).Frame.Height));
        }
        
        public static void RegisterFile(this AspectStack view, double height) {
            ((AppKit.NSView)(view.NativeControl)).SetFrameSize(new CoreGraphics.CGSize((double)((AppKit.NSView)(view.NativeControl)).Frame.Width, height));
        }
        
        public static void RegisterFile(this AspectStack view, double width, double height) {
            ((AppKit.NSView)(view.NativeControl)).SetFrameSize(new CoreGraphics.CGSize(width, height));
        }
        
        public static void UncheckView(this AspectStack view, bool enabled) {
            view.NativeControl.Enabled = enabled;
        }
        
        /// <summary>
        /// A null tool tip is stored as an empty string.
        /// </summary>
        public static void UncheckView(this AspectStack view, string toolTip) {
            ((AppKit.NSView)(view.NativeControl)).ToolTip = toolTip ?? string.Empty;
        }
    }
}
