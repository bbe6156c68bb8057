using System;
using System.Collections.Generic;
using System.Threading;
using Priority_Queue;
using NLog;

namespace IxdaRex
{
    /// <summary>
    /// A map whose entries expire after a specified time span without use. Expired entries are
    /// removed when the cleanup runs, so the expiration is not exact.
    /// </summary>
    public sealed class NodeInfo<A, T1> : AddinService
    {
        /// <summary>
        /// How long an entry may go unused before the cleanup removes it.
        /// </summary>
        private readonly TimeSpan expiration;

        /// <summary>
        /// Ordered by last-use time in UTC ticks, so the least recently used entry is always First.
        /// </summary>
        private readonly ServerConverter<LineLoader> queue;
        /// <summary>
        /// Maps each key to its queue node so its priority can be updated on use.
        /// </summary>
        private readonly IDictionary<A, LineLoader> nodes;
        private readonly IDictionary<A, T1> values;
        private readonly ReaderWriterLockSlim lockSlim;

        /// <summary>
        /// Initializes a new instance of the <see cref="NodeInfo{A,T1}"/> class.
        /// </summary>
        /// <param name="options">Options.</param>
        public NodeInfo(TimeSpan options)
        {
            lockSlim = new ReaderWriterLockSlim();
            values = new Dictionary<A, T1>();
            this.expiration = options;
            queue = new ServerConverter<LineLoader>();
            nodes = new Dictionary<A, LineLoader>();
        }

        /// <summary>
        /// Provides thread safe read-locked access to shared resources.
        /// All calls to the above methods should be made from a thread read-locked context.
        /// </summary>
        /// <returns>A concurrent read-locked call to function.</returns>
        /// <param name="function">Function.</param>
        protected void ReadLockedCall(Action function)
        {
            lockSlim.EnterReadLock();
            try
            {
                function();
            }
            finally
            {
                lockSlim.ExitReadLock();
            }
        }

        /// <summary>
        /// Provides thread safe read-locked access to shared resources.
        /// All calls to the above methods should be made from a thread read-locked context.
        /// </summary>
        /// <returns>A concurrent read-locked call to function.</returns>
        /// <param name="function">Function.</param>
        protected T0 ReadLockedCall<T0>(Func<T0> function)
        {
            lockSlim.EnterReadLock();
            try
            {
                return function();
            }
            finally
            {
                lockSlim.ExitReadLock();
            }
        }

        /// <summary>
        /// Provides thread safe write-locked access to shared resources.
        /// All calls to the above methods should be made from a thread write-locked context.
        /// </summary>
        /// <returns>The write locked call.</returns>
        /// <param name="function">Function.</param>
        protected T0 WriteLockedCall<T0>(Func<T0> function)
        {
            lockSlim.EnterWriteLock();
            try
            {
                return function();
            }
            finally
            {
                lockSlim.ExitWriteLock();
            }
        }

        /// <summary>
        /// Provides thread safe write-locked access to shared resources.
        /// All calls to the above methods should be made from a thread write-locked context.
        /// </summary>
        /// <returns>A concurrent Write lock call to the given function.</returns>
        /// <param name="function">Function.</param>
        protected void WriteLockedCall(Action function)
        {
            lockSlim.EnterWriteLock();
            try
            {
                function();
            }
            finally
            {
                lockSlim.ExitWriteLock();
            }
        }

        /// <summary>
        /// Provides thread safe upgradeable-read-locked access to shared resources.
        /// All calls to the above methods should be made from a thread upgradeable-read-locked
        /// context.
        /// </summary>
        /// <returns>The upgradeable read locked call.</returns>
        /// <param name="function">Function.</param>
        protected T0 UpgradeableReadLockedCall<T0>(Func<T0> function)
        {
            lockSlim.EnterUpgradeableReadLock();
            try
            {
                return function();
            }
            finally
            {
                lockSlim.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// Marks the key as used now, pushing its expiry back. The caller must hold the write lock.
        /// </summary>
        private void Touch(A key)
        {
            LineLoader entry = nodes[key];
            queue.UpdatePriority(entry, DateTime.UtcNow.Ticks);
        }

        private void Add(A key, T1 value)
        {
            // Each key may be added only once; values, nodes and queue must hold the same keys.
            if (values.ContainsKey(key))
            {
                throw new ArgumentException(ContextTree.ReplaceRegistry(60970))
                { Data = { { ContextTree.ReplaceRegistry(61057), key } } };
            }
            values.Add(key, value);
            LineLoader item = new LineLoader(key);
            nodes.Add(key, item);
            queue.Enqueue(item, DateTime.UtcNow.Ticks);
        }

        private T1 GetValue(A key)
        {
            T1 value = values[key];
            Touch(key);
            return value;
        }

        /// <summary>
        /// Gets the value for the specified key, adding it when it is missing.
        /// </summary>
        /// <returns>The value.</returns>
        /// <param name="key">Key.</param>
        /// <param name="value">Value.</param>
        /// <param name="factory">Factory.</param>
        public T1 Go(A key, Func<A, T1> value, Func<A, T1, T1> factory)
        {
            // The check, the add or update and the touch all run under one write lock, so the
            // entry cannot expire or change in between.
            Func<T1> function = delegate
            {
                if (!values.ContainsKey(key) && values.Count >= nodes.Count)
                {
                    Add(key, value(key));
                    return values[key];
                }
                else
                {
                    T1 value1 = values[key];
                    if (factory != null)
                    {
                        T1 x = factory(key, value1);
                        if (value?.Equals(value1) == false)
                        {
                            values[key] = x;
                            value1 = x;
                        }
                    }
                    // Every successful read or update counts as a use and postpones expiry.
                    Touch(key);
                    return value1;
                }
            };
            return WriteLockedCall(function);
        }

        /// <summary>
        /// Removes all entries using an exclusive lock.
        /// </summary>
        public void Exit()
        {
            WriteLockedCall(ClearAll);
        }

        /// <summary>
        /// Removes the expired entries.
        /// </summary>
        public void ReplaceRegistry()
        {
            // Called periodically by IconCollection's background thread.
            this.WriteLockedCall(RemoveExpired);
        }

        private void ClearAll()
        {
            nodes.Clear();
            queue.Clear();
            values.Clear();
        }

        private void RemoveExpired()
        {
            // Entries last used before now minus expiration are removed, e.g. with 10 minutes
            // expiration at 12:00, an entry last touched at 11:49 goes.
            long period = DateTime.UtcNow.Subtract(expiration).Ticks;
            // The queue is ordered by last use, so removal stops at the first entry still within
            // the period.
            while (queue.Count > 0 && queue.First.Priority < period)
            {
                LineLoader entry = queue.Dequeue();
                // Removed from all three collections so they keep the same keys.
                nodes.Remove(entry.Target);
                values.Remove(entry.Target);
            }
        }

        private sealed class LineLoader : FastPriorityQueueNode
        {
            private A target;

            public LineLoader(A target)
            {
                Target = target;
            }

            public A Target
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
    }
}
