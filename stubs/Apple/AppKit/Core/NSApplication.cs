// Stand-in for Apple's AppKit framework (the host; draws nothing): the application object and its
// main loop, the application delegate, the workspace, running applications, help and animation.
// NSApplication.Run runs the main-thread queue (CFRunLoop.Main) until Terminate.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using CoreFoundation;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public class NSApplicationDelegate : NSObject
	{
		public virtual void WillFinishLaunching (NSNotification notification) { }

		public virtual void DidFinishLaunching (NSNotification notification) { }

		public virtual void WillBecomeActive (NSNotification notification) { }

		public virtual void WillResignActive (NSNotification notification) { }

		public virtual void WillTerminate (NSNotification notification) { }

		public virtual bool OpenFile (NSApplication sender, string filename) => false;

		public virtual NSApplicationTerminateReply ApplicationShouldTerminate (NSApplication sender) => NSApplicationTerminateReply.Now;

		public virtual bool ApplicationShouldTerminateAfterLastWindowClosed (NSApplication sender) => false;
	}

	public class NSApplication : NSResponder
	{
		static readonly NSApplication shared = new NSApplication ();

		readonly List<NSWindow> windows = new List<NSWindow> ();
		bool launched, terminated;

		NSApplication () { }

		public static NSApplication SharedApplication => shared;

		// Marks the calling thread as the main thread; await continuations there go back to it.
		public static void Init ()
		{
			CFRunLoop.MarkMainThread ();
			SynchronizationContext.SetSynchronizationContext (new MainLoopSynchronizationContext ());
		}

		public NSApplicationDelegate Delegate { get; set; }

		public NSMenu MainMenu { get; set; }

		public NSMenu WindowsMenu { get; set; }

		public NSMenu HelpMenu { get; set; }

		public NSImage ApplicationIconImage { get; set; } = new NSImage ();

		public NSApplicationActivationPolicy ActivationPolicy { get; set; }

		public NSWindow [] Windows {
			get {
				lock (windows)
					return windows.ToArray ();
			}
		}

		internal NSWindow KeyWindow;

		internal void AddWindow (NSWindow window)
		{
			lock (windows)
				if (!windows.Contains (window))
					windows.Add (window);
		}

		// A closed window leaves the list; after the last one the delegate may end the app.
		internal void RemoveWindow (NSWindow window)
		{
			bool last;
			lock (windows)
				last = windows.Remove (window) && !windows.Any (w => w.IsVisible);
			if (last && Delegate != null && Delegate.ApplicationShouldTerminateAfterLastWindowClosed (this))
				Terminate (this);
		}

		// Launches once (WillFinishLaunching, DidFinishLaunching), then runs the main-thread queue
		// until Terminate. An exception from queued work leaves Run; calling Run again goes on.
		public void Run ()
		{
			Init ();
			if (!launched) {
				launched = true;
				Delegate?.WillFinishLaunching (NSNotification.FromName (new NSString ("NSApplicationWillFinishLaunchingNotification"), this));
				Delegate?.DidFinishLaunching (NSNotification.FromName (new NSString ("NSApplicationDidFinishLaunchingNotification"), this));
			}
			if (!terminated)
				CFRunLoop.Main.Run ();
		}

		// Asks the delegate; on Now it tells WillTerminate and ends Run.
		public void Terminate (NSObject sender)
		{
			var reply = Delegate?.ApplicationShouldTerminate (this) ?? NSApplicationTerminateReply.Now;
			if (reply != NSApplicationTerminateReply.Now)
				return;
			Delegate?.WillTerminate (NSNotification.FromName (new NSString ("NSApplicationWillTerminateNotification"), this));
			terminated = true;
			CFRunLoop.Main.Stop ();
		}

		public void ActivateIgnoringOtherApps (bool flag) { }

		public void BeginSheet (NSWindow sheet, NSWindow docWindow) => sheet.MakeKeyAndOrderFront (this);

		public void EndSheet (NSWindow sheet) => sheet.EndAsSheet ((nint) (long) NSModalResponse.Stop);

		// Modal sessions show the window and return at once: nothing waits for input here.
		public IntPtr BeginModalSession (NSWindow theWindow)
		{
			theWindow.MakeKeyAndOrderFront (this);
			return theWindow.Handle;
		}

		public void EndModalSession (IntPtr session) { }

		sealed class MainLoopSynchronizationContext : SynchronizationContext
		{
			public override void Post (SendOrPostCallback d, object state) => CFRunLoop.Main.Post (() => d (state));

			public override void Send (SendOrPostCallback d, object state) => CFRunLoop.Main.Send (() => d (state));

			public override SynchronizationContext CreateCopy () => this;
		}
	}

	public class NSRunningApplication : NSObject
	{
		readonly int pid;

		NSRunningApplication (int pid, string bundleIdentifier)
		{
			this.pid = pid;
			BundleIdentifier = bundleIdentifier;
		}

		public static NSRunningApplication CurrentApplication { get; } =
			new NSRunningApplication (Process.GetCurrentProcess ().Id, NSBundle.MainBundle.BundleIdentifier);

		// The process with that id, or null when none runs.
		public static NSRunningApplication GetRunningApplication (int pid)
		{
			try {
				Process.GetProcessById (pid).Dispose ();
			} catch (ArgumentException) {
				return null;
			}
			return pid == CurrentApplication.pid ? CurrentApplication : new NSRunningApplication (pid, null);
		}

		public string BundleIdentifier { get; }

		public int ProcessIdentifier => pid;

		public bool Activate (NSApplicationActivationOptions options) => true;

		public bool ForceTerminate ()
		{
			try {
				using (var p = Process.GetProcessById (pid))
					p.Kill ();
				return true;
			} catch (Exception ex) when (ex is ArgumentException || ex is InvalidOperationException || ex is System.ComponentModel.Win32Exception) {
				return false;
			}
		}
	}

	public class NSWorkspace : NSObject
	{
		readonly List<string> requests = new List<string> ();

		NSWorkspace () { }

		public static NSWorkspace SharedWorkspace { get; } = new NSWorkspace ();

		// Only this application is known to run here: no other applications have bundles.
		public NSRunningApplication [] RunningApplications => new [] { NSRunningApplication.CurrentApplication };

		// Nothing opens here: the request is recorded and taken as done.
		public bool OpenUrl (NSUrl url)
		{
			lock (requests)
				requests.Add (url.AbsoluteString);
			return true;
		}

		public bool SelectFile (string fullPath, string rootFullPath)
		{
			lock (requests)
				requests.Add (fullPath);
			return true;
		}
	}

	public class NSHelpManager : NSObject
	{
		static readonly NSHelpManager shared = new NSHelpManager ();
		readonly Dictionary<NSObject, NSAttributedString> contexts = new Dictionary<NSObject, NSAttributedString> ();

		public static NSHelpManager SharedHelpManager () => shared;

		public void SetContext (NSAttributedString attrString, NSObject theObject) => contexts [theObject] = attrString;

		// No help window is shown here; answers whether help was set for the object.
		public bool ShowContext (NSObject theObject, CGPoint pt) => contexts.ContainsKey (theObject);
	}

	public class NSAnimationContext : NSObject
	{
		public double Duration { get; set; }

		// Changes apply at once (nothing is animated), then the completion runs.
		public static void RunAnimation (Action<NSAnimationContext> changes, Action completionHandler)
		{
			changes (new NSAnimationContext ());
			completionHandler?.Invoke ();
		}
	}
}

namespace Foundation
{
	public enum AEEventClass : uint
	{
		Internet = 0x4755524c,
	}

	public enum AEEventID : uint
	{
		GetUrl = 0x4755524c,
	}

	// Apple events come from other processes through the host; none arrive here, so handlers
	// are only registered.
	public class NSAppleEventManager : NSObject
	{
		readonly Dictionary<(AEEventClass, AEEventID), (NSObject, ObjCRuntime.Selector)> handlers =
			new Dictionary<(AEEventClass, AEEventID), (NSObject, ObjCRuntime.Selector)> ();

		public static NSAppleEventManager SharedAppleEventManager { get; } = new NSAppleEventManager ();

		public void SetEventHandler (NSObject handler, ObjCRuntime.Selector handleEventSelector, AEEventClass eventClass, AEEventID eventID)
		{
			lock (handlers)
				handlers [(eventClass, eventID)] = (handler, handleEventSelector);
		}
	}

	public class NSAppleEventDescriptor : NSObject
	{
		public string StringValue { get; }

		// Descriptors only come with Apple events, which never arrive here.
		public NSAppleEventDescriptor ParamDescriptorForKeyword (uint keyword) => null;
	}
}
