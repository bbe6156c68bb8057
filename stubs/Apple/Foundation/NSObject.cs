// Stand-in for Apple's Foundation framework (host; draws nothing): the object root, whose
// main-thread calls feed the main run loop that NSApplication.Run drains.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using CoreFoundation;

namespace Foundation
{
	public class NSObject : IDisposable
	{
		static long lastHandle;

		public NSObject ()
		{
			Handle = new IntPtr (Interlocked.Increment (ref lastHandle));
		}

		public NSObject (IntPtr handle)
		{
			Handle = handle;
		}

		public IntPtr Handle { get; }

		public virtual string Description => ToString ();

		public ObjCRuntime.Class Class => new ObjCRuntime.Class (GetType ().Name);

		// Keeps the managed peer of a native object alive; every object here is managed only.
		public void MarkDirty () { }

		// Sends the message: runs the method exported under the selector's name, with the argument
		// when it takes one. An object that does not answer the selector throws, as on the host.
		public NSObject PerformSelector (ObjCRuntime.Selector sel, NSObject obj)
		{
			foreach (var method in GetType ().GetMethods (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
				var export = method.GetCustomAttribute<ExportAttribute> ();
				if (export == null || export.Selector != sel.Name)
					continue;
				try {
					return method.Invoke (this, method.GetParameters ().Length == 0 ? null : new object [] { obj }) as NSObject;
				} catch (TargetInvocationException ex) {
					ExceptionDispatchInfo.Capture (ex.InnerException).Throw ();
				}
			}
			throw new ObjCRuntime.ObjCException ($"-[{GetType ().Name} {sel.Name}]: unrecognized selector sent to instance");
		}

		public void BeginInvokeOnMainThread (Action action) => CFRunLoop.Main.Post (action);

		public void InvokeOnMainThread (Action action) => CFRunLoop.Main.Send (action);

		sealed class KeyObserver : IDisposable
		{
			public NSObject Target;
			public string Key;
			public Action<NSObservedChange> Handler;

			public void Dispose ()
			{
				lock (Target.keyObservers)
					Target.keyObservers.Remove (this);
			}
		}

		readonly List<KeyObserver> keyObservers = new List<KeyObserver> ();

		// The handler hears each change of the key's value until the returned token is disposed.
		public IDisposable AddObserver (string key, NSKeyValueObservingOptions options, Action<NSObservedChange> observer)
		{
			var token = new KeyObserver { Target = this, Key = key, Handler = observer };
			lock (keyObservers)
				keyObservers.Add (token);
			return token;
		}

		// Told by an observable property after its value changed (AppKit: NSCell.State as "state").
		internal void DidChangeValue (string key, NSObject oldValue, NSObject newValue)
		{
			KeyObserver [] targets;
			lock (keyObservers)
				targets = keyObservers.FindAll (o => o.Key == key).ToArray ();
			foreach (var target in targets)
				target.Handler (new NSObservedChange (oldValue, newValue));
		}

		public void Dispose ()
		{
			Dispose (true);
			GC.SuppressFinalize (this);
		}

		protected virtual void Dispose (bool disposing)
		{
		}
	}

	[AttributeUsage (AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor)]
	public class ExportAttribute : Attribute
	{
		public ExportAttribute (string selector) { Selector = selector; }

		public string Selector { get; }
	}
}

namespace ObjCRuntime
{
	// Raised for an Objective-C exception, such as a message an object does not answer.
	public class ObjCException : Exception
	{
		public ObjCException (string message) : base (message) { }
	}
}
