/*
 * Reads and writes a path's POSIX permission bits through the default NSFileManager; the setter
 * passes only the permissions attribute, and the getter returns them as a nullable short.
 */
namespace IxdaRex {
  using Foundation;
  
  
  public static class MenuItemQueue {
    
    public static short urlHeader;
    
    public static void UncheckView(string path, short permissions) {
      bool result = Foundation.NSFileManager.DefaultManager.SetAttributes(new Foundation.NSFileAttributes {
        PosixPermissions = permissions
      }, path);
    }
    
    public static short? UncheckView(string path) {
      Foundation.NSFileAttributes attributes = Foundation.NSFileManager.DefaultManager.GetAttributes(path);
      return attributes.PosixPermissions;
    }
  }
}
