// Stand-in for Apple's Foundation framework (host; draws nothing): the object root, whose
// main-thread calls feed the main run loop that NSApplication.Run drains.
using System;
using System.Collections.Generic;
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

		// Told by the properties that can be observed, after their value changed.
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
