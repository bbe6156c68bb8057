namespace IxdaRex {
  using System.Threading;
  using CoreGraphics;
  using AppKit;
  using Foundation;
  using System.Resources;
  using NGraphics;
  using ScreenResources;
  
  
  /// <summary>Synchronizes callbacks with the main UI thread of a Mac application.</summary>
  internal sealed class MemorySite : SynchronizationContext {
    
    public MemorySite() {
    }

    /// <summary>Creates a copy of the synchronization context.</summary>
    public override SynchronizationContext CreateCopy() {
      return new MemorySite();
    }

    /// <summary>Queues the callback to run asynchronously on the main thread.</summary>
    public override void Post(SendOrPostCallback d, object state) {
      (Foundation.NSRunLoop.Main).BeginInvokeOnMainThread(delegate {
            d(state);
      });
    }

    /// <summary>Runs the callback on the main thread and waits for it to finish.</summary>
    public override void Send(System.Threading.SendOrPostCallback d, object state) {
      ((Foundation.NSObject)(Foundation.NSRunLoop.Main)).InvokeOnMainThread(delegate {
            d(state);
      });
    }
  }
}
