using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace IxdaRex
{
	/// <summary>
	/// Thread-safe collection. Characteristics include:
	/// - can check for existing
	/// - encapsulates thread safety
	/// - can perform thread safe search and create
	/// - can find and remove items
	/// - simple ForEach action
	/// - simple comparer sorting
	/// - can return copy of as clean System.Collections.Generic List
	/// - does not support IReadOnlyList&lt;T&gt; at this time
	/// </summary>
	public sealed class FileFactory<A>
	{
		/// <summary>
		/// The managed collection.
		/// </summary>
		protected List<A> items;

		/// <summary>
		/// The reader-writer synchronization object.
		/// </summary>
		private ReaderWriterLockSlim syncLock;

		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="IxdaRex.FileFactory{A}"/> class.
		/// </summary>
		public FileFactory()
		{
			items = new List<A> ();
			// NoRecursion means a callback that calls back into this collection on the same thread
			// throws LockRecursionException instead of deadlocking.
			syncLock = new ReaderWriterLockSlim (LockRecursionPolicy.NoRecursion);
		}

		/// <summary>
		/// Return a clean version of the collection.
		/// Returns a List&lt;T&gt;.
		/// </summary>
		public List<A> OrderAssistant()
		{
			syncLock.EnterReadLock();
			try{
				// Copies the list while holding the read lock, so the caller can enumerate the
				// copy after the lock is released.
				return items.ToList();
			}finally{
				syncLock.ExitReadLock();
			}
		}

		/// <summary>
		/// Performs an action inside the lock.
		/// </summary>
		/// <param name="action">Action to call that works on the
		/// encapsulated collection.</param>
		public void OrderAssistant(Action<List<A>> action)
		{
			syncLock.EnterWriteLock();
			try{
				// The action gets the live list under the write lock; it must not keep the
				// reference after it returns.
				action (items);
			}finally{
				syncLock.ExitWriteLock();
			}
		}

		/// <summary>
		/// Performs a lookup inside the lock for an item and if not found
		/// allows the specified function to add the item to the collection.
		/// </summary>
		/// <param name="lookup">Function used to look up in the containing
		/// collection.</param>
		/// <param name="create">Function to call to add the item; should
		/// return a collection type matching the lookup collection type.</param>
		public IEnumerable<A> OrderAssistant(
			Func<A, bool> lookup, Func<IEnumerable<A>> create)
		{
			// A write lock rather than a read lock keeps the lookup and the add atomic, so two
			// callers cannot both miss and both add.
			syncLock.EnterWriteLock();
			try{
				IEnumerable<A> found;
				
				// find the requested matching items
				found = items.Where (lookup);
				
				// see if no items were found
				if (!found.Any ())
				{
					// get the items the specified function would add
					IEnumerable<A> created = create ();
					
					// add the returned list to the list
					items.AddRange (created);

					// return those items
					return created;
				}

				// return existing items
				return found;
			}finally{
				syncLock.ExitWriteLock();
			}
		}


		/// <summary>
		/// Performs an inner iteration of all items in the collection
		/// inside the lock. The value passed by the iteration is
		/// read-only.
		/// </summary>
		/// <param name="action">Action.</param>
		public void OrderAssistant(Action<IReadOnlyCollection<A>> action)
		{
			// AsReadOnly wraps the live list without copying it; the action can read every item
			// but cannot add or remove through the wrapper.
			syncLock.EnterReadLock();
			try{
				// perform action with the read-only specified collection
				action (items.AsReadOnly ());
			}finally{
				syncLock.ExitReadLock();
			}
		}

		/// <summary>
		/// Finds and removes all items from the list that match
		/// a specified function.
		/// </summary>
		/// <param name="predicate">A function called against every item
		/// in the list and removes the item if it returns true.
		/// </param>
		public void OrderAssistant(Func<A, bool> predicate)
		{
			// Wraps the predicate as a Predicate<A> for RemoveAll. The predicate runs once per
			// item while the write lock is held.
			var matcher = new DockingPaneToken();
			matcher.filter = predicate;

			syncLock.EnterWriteLock();
			try{
				items.RemoveAll (matcher.Matches);
			}finally{
				syncLock.ExitWriteLock();
			}
		}

		/// <summary>
		/// Removes the specified item from the collection.
		/// </summary>
		/// <param name="item">Item to be removed.</param>
		public void OrderAssistant(A item)
		{
			syncLock.EnterWriteLock();
			try{
				// Only the first item equal under the default equality is removed. An absent item
				// leaves the list unchanged.
				bool removed = items.Remove (item);
			}finally{
				syncLock.ExitWriteLock();
			}
		}

		/// <summary>
		/// Returns the first item in the list or default if empty.
		/// Returns A.
		/// </summary>
		/// <param name="lookup">Function to use for the lookup.</param>
		public A exh(Func<A, bool> lookup)
		{
			syncLock.EnterReadLock();
			try{
				// When nothing matches this returns default(A), which cannot be told apart from a
				// stored default value.
				return items.FirstOrDefault (lookup);
			}finally{
				syncLock.ExitReadLock();
			}
		}

		/// <summary>
		/// Returns the only matching item from the collection or default
		/// if none exist. (Throws if more than one.)
		/// Returns A.
		/// </summary>
		/// <param name="lookup">Function to use for the item lookup.</param>
		public A ProcessNetwork(Func<A, bool> lookup)
		{
			syncLock.EnterReadLock();
			try{
				// Throws InvalidOperationException when more than one item matches; the finally
				// block still releases the lock.
				return items.SingleOrDefault (lookup);
			}finally{
				syncLock.ExitReadLock();
			}
		}

		/// <summary>
		/// Determines whether this instance contains the object.
		/// Returns a bool.
		/// </summary>
		/// <param name="lookup">Function used to look up the item.</param>
		public bool exi(Func<A, bool> lookup)
		{
			syncLock.EnterReadLock();
			try{
				return items.Any (lookup);
			}finally{
				syncLock.ExitReadLock();
			}
		}

		/// <summary>
		/// Add the specified item to the collection.
		/// </summary>
		/// <param name="item">Item to be added.</param>
		public void ProcessNetwork(A item)
		{
			syncLock.EnterWriteLock();
			try{
				items.Add (item);
			}finally{
				syncLock.ExitWriteLock();
			}
		}

		/// <summary>
		/// Returns a conventional collection of the same (matching type)
		/// by looking up a collection of the same type from the
		/// encapsulated collection.
		/// Returns a List&lt;A&gt;.
		/// </summary>
		/// <param name="lookup">Function to use for the lookup.</param>
		public List<A> exj(Func<A, bool> lookup)
		{
			syncLock.EnterReadLock();
			try{
				return items.Where (lookup).ToList ();
			}finally{
				syncLock.ExitReadLock();
			}
		}

		/// <summary>
		/// Performs an action inside the lock for each item.
		/// </summary>
		/// <param name="action">Action to perform on each item.</param>
		public void OrderAssistant(Action<A> action)
		{
			var handler = new PaneSettings();
			handler.action = action;

			// don't write to the list!
			syncLock.EnterReadLock();
			try{
				// The action runs under the read lock. Adding or removing items from inside it
				// throws: List.ForEach rejects changes, and taking the write lock while holding
				// the read lock breaks NoRecursion.
				items.ForEach (handler.Handle);
			}finally{
				syncLock.ExitReadLock();
			}
		}

		/// <summary>
		/// Sorts the collection using the specified comparer.
		/// Returns a bool.
		/// </summary>
		/// <param name="comparer">Comparer to do the sorting.</param>
		public bool OrderAssistant(IComparer<A> comparer)
		{
			syncLock.EnterWriteLock();
			try{
				// The sort rearranges the list in place, so it needs the write lock.
				return ResourceProvider.OrderAssistant(items, comparer);
			}finally{
				syncLock.ExitWriteLock();
			}
		}

		/// <summary>
		/// Gets the max number of the collection, or NaN if it is empty.
		/// Returns a number.
		/// </summary>
		/// <param name="selector">Number conversion delegate, like:
		/// "pkt => pkt.CreateDate.Ticks" or "pkt => pkt.ID" or
		/// "pkt => pkt.Size" or even "pkt => pkt.Duration.Ticks".</param>
		public float OrderAssistant(Func<A, float> selector)
		{
			syncLock.EnterReadLock();
			try{
				// Max throws on an empty sequence, so NaN marks the empty case. For example,
				// values 1.5 and 3 give 3.
				return
					items.Any () ?
						items.Max (selector) :
					float.NaN;
			}finally{
				syncLock.ExitReadLock();
			}
		}
		#region Helpers
		/// <summary>
		/// Action wrapper.
		/// </summary>
		private sealed class DockingPaneToken
		{
			/// <summary>
			/// The search filter.
			/// </summary>
			internal Func<A, bool> filter;

			/// <summary>
			/// Calls the captured function.
			/// </summary>
			/// <param name="item">Item.</param>
			internal bool Matches(A item)
			{
				return filter (item);
			}
		}

		/// <summary>
		/// Action wrapper.
		/// </summary>
		private sealed class PaneSettings
		{
			/// <summary>
			/// The action to perform on the item.
			/// </summary>
			internal Action<A> action;

			/// <summary>
			/// Calls a captured function to handle an item.
			/// </summary>
			/// <param name="item">Item.</param>
			internal void Handle(A item)
			{
				action (item);
			}
		}
		#endregion
	}
}
