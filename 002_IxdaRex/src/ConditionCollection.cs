/*
 * Keeps a list of items behind a hand-built spin lock so several threads can count, add, find or
 * remove entries. Every public method loops on Interlocked.CompareExchange until it flips lockFlag
 * from 0 to 1. It then works on the list, writes 0 back and issues a memory barrier. The find and
 * remove overloads scan from the front and act on the first item the predicate accepts. They
 * release the lock in a finally block, so a throwing predicate does not leave the lock held.
 */
using System;
using System.Threading;
using System.Collections.Generic;

namespace IxdaRex
{
    /// <summary>
    /// Generic over the stored item type A; the list is only read or changed while lockFlag holds
    /// 1.
    /// </summary>
    public sealed class ConditionCollection<A>
    {
        private List<A> items;
        /// <summary>
        /// 0 means free and 1 means held; the shown methods write no other value.
        /// </summary>
        private int lockFlag;
        private long spinCount;
        public ConditionCollection()
        {
            this.items = new List<A>();
            Thread.MemoryBarrier();
        }
        public long SpinCount
        {
            get
            {
                return this.spinCount;
            }
        }
        public int UncheckView()
        {
            while (true)
            {
                // CompareExchange returns the old value, so 1 means another thread holds the lock,
                // and the loop retries at once without sleeping or yielding.
                int previous = Interlocked.CompareExchange(ref this.lockFlag, 1, 0);
                if (previous == 1)
                {
                    continue;
                }
                // Count is read inside the lock so it cannot race with a concurrent Add or
                // RemoveAt.
                int count = this.items.Count;
                Interlocked.Exchange(ref this.lockFlag, 0);
                Thread.MemoryBarrier();
                return count;
            }
        }
        public void UncheckView(A item)
        {
            while (true)
            {
                int previous = Interlocked.CompareExchange(ref this.lockFlag, 1, 0);
                if (previous == 1)
                {
                    continue;
                }
                this.items.Add(item);
                Interlocked.Exchange(ref this.lockFlag, 0);
                Thread.MemoryBarrier();
                return;
            }
        }
        public bool UncheckView(Func<A, bool> predicate, out A found)
        {
            while (true)
            {
                int previous = Interlocked.CompareExchange(ref this.lockFlag, 1, 0);
                if (previous == 1)
                {
                    continue;
                }
                A match = default(A);
                bool success = false;
                try
                {
                    // Example: with items 3, 7, 9 and predicate x > 5, the scan stops at 7 and
                    // returns true; with no match, found is default(A) and the result is false.
                    for (int index = 0; index < this.items.Count; index++)
                    {
                        if (predicate(this.items[index]))
                        {
                            match = this.items[index];
                            success = true;
                            break;
                        }
                    }
                }
                finally
                {
                    Interlocked.Exchange(ref this.lockFlag, 0);
                    Thread.MemoryBarrier();
                }
                // The out value is set after the lock is released, from the local copy taken while
                // the lock was held.
                found = match;
                return success;
            }
        }
        public bool RegisterFile(Func<A, bool> predicate, out A removed)
        {
            while (true)
            {
                int previous = Interlocked.CompareExchange(ref this.lockFlag, 1, 0);
                if (previous == 1)
                {
                    continue;
                }
                A match = default(A);
                bool success = false;
                try
                {
                    int index = 0;
                    while (index < this.items.Count)
                    {
                        if (predicate(this.items[index]))
                        {
                            match = this.items[index];
                            // The break right after RemoveAt keeps the index valid and removes at
                            // most one item; with 3, 7, 9 and x > 5 the list becomes 3, 9.
                            this.items.RemoveAt(index);
                            success = true;
                            break;
                        }
                        index++;
                    }
                }
                finally
                {
                    Interlocked.Exchange(ref this.lockFlag, 0);
                    Thread.MemoryBarrier();
                }
                removed = match;
                return success;
            }
        }
    }
}
