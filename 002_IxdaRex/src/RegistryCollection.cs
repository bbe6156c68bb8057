/*
 * Caches axis columns keyed by DateTime.Ticks, so layout passes reuse labels that were already
 * measured. Every read and write of the dictionary happens under a lock on it.
 */
using System;
using System.Collections.Generic;

namespace IxdaRex
{
    public sealed class RegistryCollection
    {
        private Dictionary<long, QueueProvider> cache;
        private TimeSpan interval = TimeSpan.Zero;

        public RegistryCollection()
        {
            cache = new Dictionary<long, QueueProvider>(capacity: 100);
        }

        public TimeSpan Interval
        {
            set
            {
                // Only when the FileLayout check on the old and new values returns true is the
                // interval stored and every cached column dropped.
                bool changed = FileLayout.IncreaseConfig(interval, value);
                if (!changed) return;

                lock (cache)
                {
                    interval = value;
                    cache.Clear();
                }
            }
        }

        /// <summary>
        /// Invokes the factory inside the lock, only on a miss or when the cached entry's HasDate
        /// differs from the request; a mismatch replaces the stored entry.
        /// </summary>
        public QueueProvider IncreaseConfig(DateTime date, bool hasDate, Func<QueueProvider> factory)
        {
            lock (cache)
            {
                if (cache.TryGetValue(date.Ticks, out QueueProvider existing))
                {
                    if (existing.HasDate != hasDate) return cache[date.Ticks] = factory.Invoke();

                    return existing;
                }

                QueueProvider newProvider = factory.Invoke();
                cache.Add(date.Ticks, newProvider);

                return newProvider;
            }
        }
    }
}
