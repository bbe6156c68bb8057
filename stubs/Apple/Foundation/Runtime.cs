// Stand-in for Apple's Foundation framework (host; draws nothing): threads, run loops, timers,
// notifications and key-value observing. Timers fire on the run loop of the thread that scheduled
// them; notifications reach their observers at once on the posting thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CoreFoundation;

namespace Foundation
{
	public class NSThread : NSObject
	{
		NSThread () { }

		public static bool IsMain => CFRunLoop.IsMainThread;

		// The scheduling priority of the calling thread, from 0 to 1.
		public static double Priority {
			get => (int) Thread.CurrentThread.Priority / 4.0;
			set => Thread.CurrentThread.Priority = (ThreadPriority) (int) Math.Round (Math.Max (0, Math.Min (1, value)) * 4);
		}
	}

	public class NSRunLoop : NSObject
	{
		NSRunLoop () { }

		public static NSRunLoop Main { get; } = new NSRunLoop ();
	}

	public class NSTimer : NSObject
	{
		// Scheduled timers are kept here until they end, so that none is collected while pending.
		static readonly HashSet<NSTimer> scheduled = new HashSet<NSTimer> ();

		readonly Action<NSTimer> action;
		readonly CFRunLoop loop;
		readonly bool repeats;
		Timer timer;

		NSTimer (TimeSpan interval, bool repeats, Action<NSTimer> action)
		{
			this.action = action;
			this.repeats = repeats;
			loop = CFRunLoop.Current;
			lock (scheduled)
				scheduled.Add (this);
			var period = repeats ? interval : Timeout.InfiniteTimeSpan;
			timer = new Timer (_ => loop.Post (Fire), null, interval, period);
		}

		public static NSTimer CreateScheduledTimer (TimeSpan when, Action<NSTimer> action) => new NSTimer (when, false, action);

		public static NSTimer CreateScheduledTimer (double seconds, Action<NSTimer> action) => CreateScheduledTimer (TimeSpan.FromSeconds (seconds), action);

		public static NSTimer CreateRepeatingScheduledTimer (TimeSpan when, Action<NSTimer> action) => new NSTimer (when, true, action);


		public bool IsValid {
			get {
				lock (scheduled)
					return scheduled.Contains (this);
			}
		}

		void Fire ()
		{
			if (!IsValid)
				return;
			if (!repeats)
				Invalidate ();
			action (this);
		}

		public void Invalidate ()
		{
			lock (scheduled)
				if (!scheduled.Remove (this))
					return;
			timer.Dispose ();
		}
	}

	public class NSNotification : NSObject
	{
		NSNotification (NSString name, NSObject obj)
		{
			Name = name;
			Object = obj;
		}

		public static NSNotification FromName (NSString name, NSObject obj) => new NSNotification (name, obj);

		public NSString Name { get; }

		public NSObject Object { get; }
	}

	public class NSNotificationCenter : NSObject
	{
		sealed class Observer : NSObject
		{
			public NSString Name;
			public NSObject Sender;
			public Action<NSNotification> Handler;
		}

		readonly List<Observer> observers = new List<Observer> ();

		NSNotificationCenter () { }

		public static NSNotificationCenter DefaultCenter { get; } = new NSNotificationCenter ();

		// The handler hears notifications of that name (any, when null) from that object (any, when null).
		public NSObject AddObserver (NSString aName, Action<NSNotification> notify, NSObject fromObject)
		{
			var observer = new Observer { Name = aName, Sender = fromObject, Handler = notify };
			lock (observers)
				observers.Add (observer);
			return observer;
		}

		public void PostNotification (NSNotification notification)
		{
			Observer [] targets;
			lock (observers)
				targets = observers.Where (o => (o.Name == null || o.Name.Equals (notification.Name)) && (o.Sender == null || o.Sender == notification.Object)).ToArray ();
			foreach (var target in targets)
				target.Handler (notification);
		}
	}

	[Flags]
	public enum NSKeyValueObservingOptions : ulong
	{
		New = 1,
		Old = 2,
	}

	public class NSObservedChange
	{
		internal NSObservedChange (NSObject oldValue, NSObject newValue)
		{
			OldValue = oldValue;
			NewValue = newValue;
		}

		public NSObject OldValue { get; }

		public NSObject NewValue { get; }
	}

	[Flags]
	public enum NSActivityOptions : ulong
	{
		UserInitiated = 0x00FFFFFF,
		LatencyCritical = 0xFF00000000,
	}
}
