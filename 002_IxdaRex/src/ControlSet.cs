/*
 * Opens a file through one lazily created WindowFactory that the whole class shares, or shows a
 * modal alert naming the path when no file is found. The parameterless factory call runs before
 * the existence check, whether or not the file exists.
 */
namespace IxdaRex {
  using System;
  using System.IO;
  using AppKit;
  
  
  public static class ControlSet {
    
    private static Lazy<WindowFactory> windowFactory = new Lazy<WindowFactory>(CreateWindowFactory);
    
    public static void UncheckView(string path) {
      if (!File.Exists(path)) {
        // A path that does not exist as given is retried under ConditionEventArgs.urlHeader, so a
        // bare name missing from the working directory can still resolve.
        path = Path.Combine(ConditionEventArgs.urlHeader, path);
      }
      UncheckView();
      if (FileExists(path)) {
        windowFactory.Value.UncheckView(path);
        return;
      }
      ShowFileNotFound(path);
    }
    
    public static void UncheckView() {
      windowFactory.Value.UncheckView();
    }
    
    private static bool FileExists(string path) {
      return File.Exists(path);
    }
    
    private static void ShowFileNotFound(string path) {
      string message = string.Format(NetworkEventArgs.UncheckView(14519), path);
      AppKit.NSAlert alert = new AppKit.NSAlert {
        MessageText = NetworkEventArgs.UncheckView(14574),
        InformativeText = message
      };
      nint response = alert.RunModal();
    }
    
    private static WindowFactory CreateWindowFactory() {
      return new WindowFactory();
    }
  }
}
