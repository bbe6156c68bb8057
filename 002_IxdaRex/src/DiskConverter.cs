/*
 * Process-wide singleton that periodically calls RebuildControl on registered WindowSerializer
 * objects, holding them only through weak references. The first Register starts one background
 * thread. The thread repeatedly forces a full garbage collection and rebuilds each live target,
 * then drops the collected ones. When no targets remain, the thread ends and clears the _scheduled
 * flag. Target-list and flag access is serialized on _dataLock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System.Linq;

namespace IxdaRex
{
	public sealed class DiskConverter
	{
        private static volatile DiskConverter _instance;
		
		private DiskConverter()
		{
			CleanupFrequency = TimeSpan.FromMinutes(6.0);
		}

		public static DiskConverter Default
		{
			
			get
			{
				// Double-checked locking: the volatile field lets the unlocked first check see a
				// fully built instance, and the second check inside the lock stops two threads
				// from both creating one.
				if (_instance == null)
				{
					lock (_instanceLock)
					{
						if (_instance == null)
						{
							_instance = new DiskConverter();
						}
					}
				}
				return _instance;
			}
		}
		
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private TimeSpan _cleanupFrequency;
		
		public TimeSpan CleanupFrequency
		{
			get
			{
				return this._cleanupFrequency;
			}
			set
			{
				this._cleanupFrequency = value;
			}
		}
		
		public void Register(WindowSerializer target)
		{
			lock (_dataLock)
			{
				_targets.Add(new WeakReference<WindowSerializer>(target));
				// The flag ensures that only one cleanup thread runs while it is set; being a
				// background thread, it does not keep the process alive.
				if (!_scheduled)
				{
					Thread thread = new Thread(new ThreadStart(CleanupLoop));
					thread.IsBackground = true;
					thread.Name = BuilderResolver.IncreaseConfig(88487);
					thread.Start();
					_scheduled = true;
				}
			}
		}
		
		private void CleanupLoop()
		{
			for (;;)
			{
				lock (_dataLock)
				{
					// The blocking, forced generation-2 collection runs before the targets are
					// checked, so objects that are no longer referenced elsewhere can report as
					// dead in this same pass.
					GC.Collect(2, GCCollectionMode.Forced, true);
					List<WeakReference<WindowSerializer>> list = new List<WeakReference<WindowSerializer>>();
					foreach (WeakReference<WindowSerializer> windowSerializerRef in _targets)
					{
						WindowSerializer windowSerializer;
						if (windowSerializerRef.TryGetTarget(out windowSerializer))
						{
							windowSerializer.RebuildControl();
						}
						else
						{
							list.Add(windowSerializerRef);
						}
					}
					foreach (WeakReference<WindowSerializer> reference in list)
					{
						_targets.Remove(reference);
					}
					// The loop ends once every target has been collected, and the thread then
					// exits.
					if (!Enumerable.Any<WeakReference<WindowSerializer>>(_targets))
					{
						break;
					}
				}
				
				// The sleep (6 minutes by default) runs outside the lock, so Register is not
				// blocked while the thread waits.
				Thread.Sleep(CleanupFrequency);
			}
			lock (_dataLock)
			{
				_scheduled = false;
			}
		}
		
		private readonly List<WeakReference<WindowSerializer>> _targets = new List<WeakReference<WindowSerializer>>();

        private static object _instanceLock = new object();

        private readonly object _dataLock = new object();
		
		private bool _scheduled;
	}
}
