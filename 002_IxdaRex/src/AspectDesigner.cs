/*
 * Caches values by key under a reader-writer lock and drops those older than a set age. Each key
 * has a value in values and a node in entries, and that node also sits in expiryQueue with the UTC
 * ticks of its add or last touch as its priority. GetOrAdd and Clear change all three collections
 * together under the write lock, and RemoveExpired pops the oldest nodes while they are older than
 * the cutoff.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Priority_Queue;

namespace IxdaRex
{
	public sealed class AspectDesigner<TKey, TValue> : GroupConverter
	{
		/// <summary>
		/// Keeps its key so that a node popped from expiryQueue can remove the matching values and
		/// entries items.
		/// </summary>
		private sealed class AddinLoader : FastPriorityQueueNode
		{
			[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
			private TKey target;

			public AddinLoader(TKey target)
			{
				Target = target;
			}

			public TKey Target
			{
				get
				{
					return target;
				}
				set
				{
					target = value;
				}
			}
		}

		private readonly TimeSpan expiry;

		private readonly RegistryList<AddinLoader> expiryQueue;

		private readonly IDictionary<TKey, AddinLoader> entries;

		private readonly IDictionary<TKey, TValue> values;

		/// <summary>
		/// Built with the default policy, this lock rejects recursion, so calling one locked helper
		/// inside another helper's delegate throws LockRecursionException.
		/// </summary>
		private readonly ReaderWriterLockSlim valuesLock;

		public AspectDesigner(TimeSpan expiry)
		{
			valuesLock = new ReaderWriterLockSlim();
			values = new Dictionary<TKey, TValue>();
			this.expiry = expiry;
			expiryQueue = new RegistryList<AddinLoader>();
			entries = new Dictionary<TKey, AddinLoader>();
		}

		protected void ReadLocked(Action action)
		{
			valuesLock.EnterReadLock();
			try
			{
				action();
			}
			finally
			{
				valuesLock.ExitReadLock();
			}
		}

		protected TResult ReadLocked<TResult>(Func<TResult> func)
		{
			valuesLock.EnterReadLock();
			try
			{
				return func();
			}
			finally
			{
				valuesLock.ExitReadLock();
			}
		}

		protected TResult WriteLocked<TResult>(Func<TResult> func)
		{
			valuesLock.EnterWriteLock();
			try
			{
				return func();
			}
			finally
			{
				valuesLock.ExitWriteLock();
			}
		}

		protected void WriteLocked(Action action)
		{
			valuesLock.EnterWriteLock();
			try
			{
				action();
			}
			finally
			{
				valuesLock.ExitWriteLock();
			}
		}

		protected TResult UpgradeableReadLocked<TResult>(Func<TResult> func)
		{
			valuesLock.EnterUpgradeableReadLock();
			try
			{
				return func();
			}
			finally
			{
				valuesLock.ExitUpgradeableReadLock();
			}
		}

		private void Touch(TKey key)
		{
			AddinLoader entry = entries[key];
			expiryQueue.UpdatePriority(entry, DateTime.UtcNow.Ticks);
		}

		private void Add(TKey key, TValue value)
		{
			if (values.ContainsKey(key))
			{
				// A duplicate is rejected before any collection changes, which keeps the three
				// collections in step, and the key is placed in the exception's Data.
				throw new ArgumentException(PluginSet.OrderAssistant(60504))
				{
					Data = {
						{ PluginSet.OrderAssistant(60591), key }
					}
				};
			}
			values.Add(key, value);
			AddinLoader addinLoader = new AddinLoader(key);
			entries.Add(key, addinLoader);
			expiryQueue.Enqueue(addinLoader, DateTime.UtcNow.Ticks);
		}

		private TValue GetAndTouch(TKey key)
		{
			TValue result = values[key];
			Touch(key);
			return result;
		}

		public TValue GetOrAdd(TKey key, Func<TKey, TValue> create, Func<TKey, TValue, TValue> update)
		{
			return WriteLocked(delegate
			{
				TValue val;
				if (values.TryGetValue(key, out val))
				{
					// An existing key returns the result of update without calling Touch, so
					// GetOrAdd does not refresh that key's age.
					return update(key, val);
				}
				TValue val2 = create(key);
				Add(key, val2);
				return val2;
			});
		}

		public void Clear()
		{
			WriteLocked(delegate
			{
				entries.Clear();
				expiryQueue.Clear();
				values.Clear();
			});
		}

		public void RemoveExpired()
		{
			WriteLocked(delegate
			{
				// Example: with a 10-minute expiry, a node stamped 12 minutes ago is below the
				// cutoff and is removed. The loop stops at the first newer node, because the queue
				// keeps the smallest tick first.
				for (long cutoff = DateTime.UtcNow.Subtract(expiry).Ticks; expiryQueue.Count > 0 && expiryQueue.First.Priority < cutoff; expiryQueue.Dequeue())
				{
					entries.Remove(expiryQueue.First.Target);
					values.Remove(expiryQueue.First.Target);
				}
			});
		}
	}
}
