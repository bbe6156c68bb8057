/*
 * Keeps a key-value cache whose entries expire a fixed timeout after insertion, guarded by one
 * reader-writer lock. Each key has a value in values and a node in nodes, and the priority queue
 * orders the nodes by insertion time in UTC ticks, so eviction works from the oldest end. The
 * public calls run under the write lock: RegisterFile with a key inserts or mutates, RegisterFile
 * with no arguments empties everything, and UncheckView evicts expired entries.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Priority_Queue;

namespace IxdaRex {
	public sealed class DeploymentContext<A, T1>: ImageToken {
		private readonly TimeSpan timeout;
		private readonly PaneTable<PackageDesigner> expirationQueue;
		private readonly IDictionary<A, PackageDesigner> nodes;
		private readonly IDictionary<A, T1> values;
		/// <summary>
		/// The lock uses default settings, so nesting, such as calling OrderMenu inside a
		/// RegisterFile callback, throws LockRecursionException.
		/// </summary>
		private readonly ReaderWriterLockSlim syncLock;
		public DeploymentContext(TimeSpan timeout) : base() {
			syncLock = new ReaderWriterLockSlim();
			values = new Dictionary<A, T1>();
			this.timeout = timeout;
			expirationQueue = new PaneTable<PackageDesigner>();
			nodes = new Dictionary<A, PackageDesigner>();
		}
		protected void RegisterFile(Action action) {
			syncLock.EnterReadLock();
			try {
				action();
			} finally {
				syncLock.ExitReadLock();
			}
		}
		protected T RegisterFile<T>(Func<T> func) {
			syncLock.EnterReadLock();
			try {
				return func();
			} finally {
				syncLock.ExitReadLock();
			}
		}
		protected T OrderMenu<T>(Func<T> func) {
			syncLock.EnterWriteLock();
			try {
				return func();
			} finally {
				syncLock.ExitWriteLock();
			}
		}
		protected void OrderMenu(Action action) {
			syncLock.EnterWriteLock();
			try {
				action();
			} finally {
				syncLock.ExitWriteLock();
			}
		}
		protected T RegisterQueue<T>(Func<T> func) {
			syncLock.EnterUpgradeableReadLock();
			try {
				return func();
			} finally {
				syncLock.ExitUpgradeableReadLock();
			}
		}
		private void Touch(A a) {
			var node = nodes[a];
			expirationQueue.UpdatePriority(node, DateTime.UtcNow.Ticks);
		}
		/// <summary>
		/// Keeps values, nodes and the queue in step; a duplicate key throws before any of the
		/// three changes.
		/// </summary>
		private void AddEntry(A a, T1 b) {
			if (values.ContainsKey(a))
				throw new ArgumentException(NetworkEventArgs.UncheckView(60779)){Data = {{NetworkEventArgs.UncheckView(60866), a}}};
			values.Add(a, b);
			var node = new PackageDesigner(a);
			nodes.Add(a, node);
			expirationQueue.Enqueue(node, DateTime.UtcNow.Ticks);
		}
		private T1 GetAndTouch(A a) {
			var b = values[a];
			Touch(a);
			return b;
		}
		/// <summary>Adds an item to the collection.  If the item already exists, its value is replaced by the mutator's result.</summary>
		public T1 RegisterFile(A key, Func<A, T1> creator, Func<A, T1, T1> mutator) {
			return this.OrderMenu(() => {
				if (values.ContainsKey(key)) {
					var curValue = values[key];
					var newValue = mutator != null ? mutator(key, curValue) : default(T1);
					// Writes back only when the result differs from the current value, and a null
					// result is always written. The node's priority is left alone, so expiry still
					// counts from the first insertion.
					if (newValue?.Equals(curValue) != true)
						values[key] = newValue;
					return newValue;
				} else {
					T1 value = creator(key);
					AddEntry(key, value);
					return value;
				}
			});
		}
		public void RegisterFile() {
			OrderMenu(ClearAll);
		}
		public void UncheckView() {
			OrderMenu(RemoveExpired);
		}
		private void ClearAll() {
			nodes.Clear();
			expirationQueue.Clear();
			values.Clear();
		}
		private void RemoveExpired() {
			// With a ten-minute timeout, an entry queued at 12:00 is removed by the first call
			// made after 12:10.
			var deleteUntil = DateTime.UtcNow.Subtract(timeout).Ticks;
			while (expirationQueue.Count > 0 && expirationQueue.First.Priority < deleteUntil) {
				var node = expirationQueue.Dequeue();
				nodes.Remove(node.Target);
				values.Remove(node.Target);
			}
		}
		private sealed class PackageDesigner : FastPriorityQueueNode {
			public PackageDesigner(A target) {
				Target = target;
			}
			public A Target { get; set; }
		}
	}
}
