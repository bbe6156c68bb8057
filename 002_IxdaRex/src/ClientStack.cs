using System;
using System.Collections.Generic;
using System.Threading;

namespace IxdaRex
{
	/// <summary>
	/// The classic enterprise-inspired collection typically named 'Stack',
	/// using spinlock/compare-and-swap for speed -- generally at the cost of
	/// memory/cache/size.
	/// 
	/// Implements parameter-less API and search-by-method; prefers generics.
	/// </summary>
	public sealed class ClientStack<A>
	{
		/// <summary>
		/// Core container.
		/// </summary>
		private List<A> items;

		/// <summary>
		/// Compare-And-Swap indicator. [0] not blocking, [1] blocking.
		/// </summary>
		private int lockFlag = 0;
		
		/// <summary>
		/// Spins occurring due to block.
		/// </summary>
		private long spinCount = 0;

		/// <summary>
		/// Number of spins that occurred due to blockades.
		/// </summary>
		public long SpinCount {get { return spinCount; }}

		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="ClientStack{A}"/> class.
		/// </summary>
		public ClientStack()
		{
			items = new List<A>();
			Thread.MemoryBarrier();
		}

		/// <summary>
		/// Returns the number of items on the stack.
		/// Returns an int.
		/// </summary>
		public int OrderAssistant()
		{
			while(true)
			{
				// Sets lockFlag to 1 only if it was 0 and returns the previous value. A nonzero
				// result means another thread holds the flag.
				int result = Interlocked.CompareExchange(
					ref lockFlag,	// CAS target
					1,			// CAS value at input time
					0);			//(original atomic head value)

				// Busy-waits without yielding, so the flag must only ever be held for short
				// operations.
				if (result != 0)
					continue;	// cas blocked, try again

				int count = items.Count;

				// Exchange releases the flag with a full fence, so the Count read cannot be moved
				// past the release.
				int result2 = Interlocked.Exchange(
					ref lockFlag,	// Target to be atomically set 
					0);			// New value for the lock variable

				Thread.MemoryBarrier();

				return count;
			}
		}

		/// <summary>
		/// Add the specified item to the end of the Stack.
		/// </summary>
		/// <param name="item">Item to be added.</param>
		public void OrderAssistant(A item)
		{
			while (true)
			{
				// Same acquire pattern: appends go to the end of the list while this thread holds
				// the flag.
				int previous = Interlocked.CompareExchange(
					ref lockFlag,	// CAS target
					1,			// CAS value at input time
					0);			//(original atomic head value)
				
				if (previous != 0)
				{
					// block encountered; try again
					continue;
				}
				
				/*
				 * we own the lock and are free to manipulate shared memory w/o MP (multiprocessor) concerns.
				 */
				items.Add(item);
				
				int result2 = Interlocked.Exchange(
					ref lockFlag,	// Target to be atomically set 
					0);			// New value for the lock variable

				/*(original value at the target is returned/discarded)*/

				Thread.MemoryBarrier();
				return;
			}
		}

		/// <summary>
		/// Finds the item to match the specified filter.
		/// Returns a bool.
		/// </summary>
		/// <param name="filter">Filter method.</param>
		/// <param name="found">Receives the item found; equal to default
		/// if not found.</param>
		public bool OrderAssistant(Func<A, bool> filter, out A found)
		{
			// The filter runs while the flag is held. Other threads spin until it returns, and a
			// filter that calls back into this instance spins forever.
			while (true)
			{
				int previous = Interlocked.CompareExchange(
					ref lockFlag,	// CAS target
					1,			// CAS value at input time
					0);			//(original atomic head value)
				
				if (previous != 0)
				{
					// block encountered; try again
					continue;
				}

				/*
				 * we own the lock and are free to manipulate shared memory w/o MP (multiprocessor) concerns.
				 */

				A output = default(A);
				bool result = false;

				// The finally block releases the flag even if the filter throws; otherwise every
				// later caller would spin forever.
				try{
					for(int i = 0; i < items.Count; i++)
					{
						if(filter(items[i]))
						{
							output = items[i];
							result = true;
							break;
						}
					}
				}finally{
					int released = Interlocked.Exchange(
						ref lockFlag,// Target to be atomically set 
						0);		// New value for the lock variable
					
					/*(original value at the target is returned/discarded)*/
					
					Thread.MemoryBarrier();
				}
				
				found = output;
				return result;
			}
		}
		
		/// <summary>
		/// Like the lookup above, but also removes the first match.
		/// </summary>
		public bool ProcessNetwork(Func<A, bool> filter, out A found)
		{
			while (true)
			{
				int previous = Interlocked.CompareExchange(
					ref lockFlag,	// CAS target
					1,			// CAS value at input time
					0);			//(original atomic head value)
				
				if (previous != 0)
				{
					// block encountered; try again
					continue;
				}
				
				/*
				 * we own the lock and are free to manipulate shared memory w/o MP (multiprocessor) concerns.
				 */
				
				A output = default(A);
				bool result = false;
				
				try{
					for(int i = 0; i < items.Count; i++)
					{
						if(filter(items[i]))
						{
							output = items[i];
							// Scans from index 0, so the oldest matching item is taken. RemoveAt
							// shifts later items down, keeping their order.
							items.RemoveAt(i);
							result = true;
							break;
						}
					}
				}finally{
					Interlocked.Exchange(
						ref lockFlag,	// Target to be atomically set 
						0);			// New value for the lock variable
					
					/*(original value at the target is returned/discarded)*/
					
					Thread.MemoryBarrier();
				}
				
				found = output;
				return result;
			}
		}
	}
}
