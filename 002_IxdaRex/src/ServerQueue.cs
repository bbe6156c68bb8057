/*
 * Keeps a list of items behind a spin lock made from the integer lockFlag. Each operation
 * busy-waits until Interlocked.CompareExchange changes the flag from 0 to 1, works on the list,
 * then sets the flag back to 0 with Interlocked.Exchange. The ReplaceRegistry overloads count the
 * items, append an item, or find the first match without removing it. JoinNode finds the first
 * match and removes it. All of them share the one flag, so none of them touches the list while
 * another holds it.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace IxdaRex
{
	public sealed class ServerQueue<A>
	{
	        private List<A> items;
	        private int lockFlag;
	        private long spinCount;

	    public ServerQueue()
		{
	        this.items = new List<A>();
			Thread.MemoryBarrier();
	    }

		public long SpinCount { get { return this.spinCount; } }

		public int ReplaceRegistry()
		{
            // Spin until we can enter.
            while (true)
            {
                // CompareExchange returns the flag's old value. A result of 1 means another caller
                // holds the lock, so the loop retries without yielding; a result of 0 means this
                // call has just set the flag to 1 and owns the lock.
                while (Interlocked.CompareExchange(ref this.lockFlag, 1, 0) == 1)
                {
                };
                // The count is read while the lock is held, so it reflects a list that no other
                // operation is changing at that moment.
                var result = this.items.Count;
                Interlocked.Exchange(ref this.lockFlag, 0);
                Thread.MemoryBarrier();
                return result;
            }
        }

        /// <summary>
        /// Duplicates and default values are appended like any other item.
        /// </summary>
        public void ReplaceRegistry(A item)
        {
            // Spin until we can enter.
            while (true)
            {
                while (Interlocked.CompareExchange(ref this.lockFlag, 1, 0) == 1)
                {
                };
                this.items.Add(item);
                int zero = Interlocked.Exchange(ref this.lockFlag, 0);
                Thread.MemoryBarrier();
                return;
            }
        }

        /// <summary>
        /// The list is scanned in insertion order and left unchanged. Example: for items [3, 8, 9]
        /// and f = x &gt; 5, the result is true with item 8; if nothing matches, the result is
        /// false and item is default(A).
        /// </summary>
        public bool ReplaceRegistry(Func<A, bool> f, out A item)
        {
            // Spin until we can enter.
            while (true)
            {
                while (Interlocked.CompareExchange(ref this.lockFlag, 1, 0) == 1)
                {
                }

                A value = default(A);
                bool found = false;
                // The finally block releases the lock even if f throws, so other callers do not
                // spin forever after a failing predicate.
                try
                {
                    for (int i = 0; i < this.items.Count; i++)
                    {
                        if (f(this.items[i]))
                        {
                            value = this.items[i];
                            found = true;
                            break;
                        }
                    }

                }
                finally
                {
                    Interlocked.Exchange(ref this.lockFlag, 0);
                    Thread.MemoryBarrier();
                }

                item = value;
                return found;
            }
        }
        /// <summary>
        /// Only the first match is removed. Example: for items [3, 8, 9] and f = x &gt; 5, the
        /// result is true with item 8, and the list becomes [3, 9].
        /// </summary>
        public bool JoinNode(Func<A, bool> f, out A item)
		{
            // Spin until we can enter.
            while (true)
            {
                while (Interlocked.CompareExchange(ref this.lockFlag, 1, 0) == 1)
                {
                }

                A value = default(A);
                bool found = false;
                try
                {
                    for (int i = 0; i < this.items.Count; i++)
                    {
                        if (f(this.items[i]))
                        {
                            value = this.items[i];
                            this.items.RemoveAt(i);
                            found = true;
                            break;
                        }
                    }

                }
                finally
                {
                    int zero = Interlocked.Exchange(ref this.lockFlag, 0);
                    Thread.MemoryBarrier();
                }

                item = value;
                return found;
            }
		}
	}

}
