/*
 * Wraps a fast priority queue of nodes so it grows on demand instead of having a fixed capacity;
 * every other member passes straight through.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Priority_Queue;

namespace IxdaRex {
	public sealed class PaneTable<A> : IPriorityQueue<A>, IEnumerable<A> where A: FastPriorityQueueNode {
		#region Computed Values
		/// <summary>
		/// Starts with room for ten nodes.
		/// </summary>
		readonly FastPriorityQueue<A> queue = new FastPriorityQueue<A>(10);
		#endregion
		public A First {
			get { return queue.First; }
		}
		public int Count {
			get { return queue.Count; }
		}
		public void Clear() {
			queue.Clear();
		}
		public bool Contains(A node) {
			return queue.Contains(node);
		}
		public A Dequeue() {
			return queue.Dequeue();
		}
		public void Enqueue(A node, double priority) {
			// When full, capacity grows by 20 percent, rounded: 10 becomes 12, then 14, then 17.
			if (queue.MaxSize == queue.Count) {
				queue.Resize((int)Math.Round((double)queue.MaxSize * 1.2));
			}
			queue.Enqueue(node, priority);
		}
		public IEnumerator<A> GetEnumerator() {
			return queue.GetEnumerator();
		}
		public void Remove(A node) {
			queue.Remove(node);
		}
		IEnumerator IEnumerable.GetEnumerator() {
			return queue.GetEnumerator();
		}
		public void UpdatePriority(A node, double priority) {
			queue.UpdatePriority(node, priority);
		}
	}
}
