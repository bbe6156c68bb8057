// Stand-in for Apple's CoreFoundation framework (host; draws nothing): run loops, whose main loop
// is the main-thread queue that NSApplication.Run and BeginInvokeOnMainThread share, and
// dispatch queues.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Foundation;

namespace CoreFoundation
{
	public class CFRunLoop
	{
		static readonly CFRunLoop main = new CFRunLoop ();
		[ThreadStatic] static CFRunLoop current;

		readonly BlockingCollection<Action> queue = new BlockingCollection<Action> ();
		readonly List<CFRunLoopSource> sources = new List<CFRunLoopSource> ();
		readonly Action stopMarker = () => { };
		int running;

		internal Thread Thread;

		CFRunLoop () { }

		public static CFRunLoop Main => main;

		public static CFRunLoop Current {
			get {
				if (main.Thread == Thread.CurrentThread)
					return main;
				if (current == null)
					current = new CFRunLoop { Thread = Thread.CurrentThread };
				return current;
			}
		}

		public static NSString ModeDefault { get; } = new NSString ("kCFRunLoopDefaultMode");

		internal static bool IsMainThread => main.Thread == null || main.Thread == Thread.CurrentThread;

		// The first thread that marks itself (NSApplication.Init) or runs the main loop is the main thread.
		internal static void MarkMainThread ()
		{
			if (main.Thread == null)
				main.Thread = Thread.CurrentThread;
		}

		// Runs queued work on the calling thread until Stop; an exception from the work leaves Run.
		public void Run ()
		{
			if (this == main)
				MarkMainThread ();
			Interlocked.Increment (ref running);
			try {
				foreach (var work in queue.GetConsumingEnumerable ()) {
					if (work == stopMarker)
						return;
					work ();
				}
			} finally {
				Interlocked.Decrement (ref running);
			}
		}

		public void Stop ()
		{
			if (Volatile.Read (ref running) > 0)
				queue.Add (stopMarker);
		}

		public void AddSource (CFRunLoopSource source, NSString mode)
		{
			lock (sources)
				sources.Add (source);
		}

		internal void Post (Action work) => queue.Add (work);

		// Runs the work inline on the loop's own thread (or before there is a main thread), else
		// queues it and waits until the loop has run it.
		internal void Send (Action work)
		{
			if (this == main ? IsMainThread : Thread == Thread.CurrentThread) {
				work ();
				return;
			}
			Exception error = null;
			using (var done = new ManualResetEventSlim ()) {
				Post (() => {
					try {
						work ();
					} catch (Exception ex) {
						error = ex;
					} finally {
						done.Set ();
					}
				});
				done.Wait ();
			}
			if (error != null)
				throw error;
		}
	}

	public class CFRunLoopSource
	{
		readonly IntPtr handle;

		public CFRunLoopSource (IntPtr handle) { this.handle = handle; }
	}

	[StructLayout (LayoutKind.Sequential)]
	public struct CFStreamClientContext
	{
		public IntPtr Version;
		public IntPtr Info;
		public IntPtr Retain;
		public IntPtr Release;
		public IntPtr CopyDescription;
	}

	public enum CFSocketCallBackType : ulong
	{
		DataCallBack = 3,
	}

	public struct DispatchTime
	{
		readonly DateTime when;

		public DispatchTime (DispatchTime when, TimeSpan delta) { this.when = when.when + delta; }

		DispatchTime (DateTime when) { this.when = when; }

		public static DispatchTime Now => new DispatchTime (DateTime.UtcNow);

		internal TimeSpan Remaining {
			get {
				var left = when - DateTime.UtcNow;
				return left > TimeSpan.Zero ? left : TimeSpan.Zero;
			}
		}
	}

	public class DispatchQueue
	{
		readonly bool main;

		DispatchQueue (bool main) { this.main = main; }

		public static DispatchQueue MainQueue { get; } = new DispatchQueue (true);

		public static DispatchQueue DefaultGlobalQueue { get; } = new DispatchQueue (false);

		public void DispatchAsync (Action action)
		{
			if (main)
				CFRunLoop.Main.Post (action);
			else
				ThreadPool.QueueUserWorkItem (_ => action ());
		}

		public void DispatchAfter (DispatchTime when, Action action)
		{
			Task.Delay (when.Remaining).ContinueWith (_ => DispatchAsync (action));
		}
	}
}
