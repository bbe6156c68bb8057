/*
 * Maps a ToolboxInfo value to an AppKit text alignment: wrapperCount gives centered, versionLength
 * gives right, and urlHeader or any other value gives left.
 */
namespace IxdaRex {
  using NGraphics;
  using AppKit;
  using ScreenResources;

  public static class ConfigInvoker {

    public static NSTextAlignment UncheckView(this ToolboxInfo value) {
      switch (value) {
        case ToolboxInfo.wrapperCount:
          return NSTextAlignment.Center;
        case ToolboxInfo.versionLength:
          return NSTextAlignment.Right;
        case ToolboxInfo.urlHeader:
          return NSTextAlignment.Left;
      }
      return NSTextAlignment.Left;
    }
  }
}
