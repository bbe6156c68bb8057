using System.Collections.Generic;
using System.Threading;
using AppKit;
using Foundation;
using Xunit;

namespace IxdaRex.Tests
{
    public class AppleHostTests
    {
        sealed class RecordingDelegate : NSApplicationDelegate
        {
            public readonly List<string> Calls = new List<string>();

            public override void DidFinishLaunching(NSNotification notification) => Calls.Add("launched");

            public override void WillTerminate(NSNotification notification) => Calls.Add("terminating");
        }

        [Fact]
        public void WorkPostedFromAnotherThreadRunsInsideRunOnTheMainThreadUntilTerminate()
        {
            var app = NSApplication.SharedApplication;
            var appDelegate = new RecordingDelegate();
            app.Delegate = appDelegate;
            Thread ranOn = null;
            var main = new Thread(() =>
            {
                NSApplication.Init();
                app.Run();
            }) { IsBackground = true };
            main.Start();

            new NSObject().BeginInvokeOnMainThread(() =>
            {
                ranOn = Thread.CurrentThread;
                appDelegate.Calls.Add("posted work");
                app.Terminate(app);
            });

            Assert.True(main.Join(10000), "Run did not end after Terminate");
            Assert.Same(main, ranOn);
            Assert.Equal(new[] { "launched", "posted work", "terminating" }, appDelegate.Calls);
        }
    }
}
