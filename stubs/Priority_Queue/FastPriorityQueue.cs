// Stand-in for Priority_Queue's old one-parameter API (IPriorityQueue<T>, FastPriorityQueue<T> with float priorities, as the built version of the program implements it); the served OptimizedPriorityQueue 5.x has only the two-parameter IPriorityQueue<TItem, TPriority>.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Priority_Queue {
	public class FastPriorityQueueNode {
		public float Priority { get; internal set; }
		internal int QueueIndex;
		internal long InsertionIndex;
	}

	public interface IPriorityQueue<T> : IEnumerable<T> {
		int Count { get; }
		T First { get; }
		void Clear();
		bool Contains(T node);
		T Dequeue();
		void Enqueue(T node, float priority);
		void Remove(T node);
		void UpdatePriority(T node, float priority);
	}

	/// <summary>
	/// Binary min-heap of fixed size: the lowest priority comes first, and of equal priorities the
	/// one enqueued first.
	/// </summary>
	public sealed class FastPriorityQueue<T> : IPriorityQueue<T> where T : FastPriorityQueueNode {
		T[] nodes;
		long insertions;

		public FastPriorityQueue(int maxNodes) { nodes = new T[maxNodes]; }

		public int Count { get; private set; }
		public int MaxSize => nodes.Length;
		public T First => Count > 0 ? nodes[0] : throw new InvalidOperationException("The queue is empty.");

		public void Resize(int maxNodes) {
			if (maxNodes < Count)
				throw new InvalidOperationException("The queue holds more nodes than " + maxNodes + ".");
			Array.Resize(ref nodes, maxNodes);
		}

		public void Clear() {
			Array.Clear(nodes, 0, Count);
			Count = 0;
		}

		public bool Contains(T node) => node.QueueIndex < Count && nodes[node.QueueIndex] == node;

		public void Enqueue(T node, float priority) {
			if (Count == nodes.Length)
				throw new InvalidOperationException("The queue is full.");
			node.Priority = priority;
			node.InsertionIndex = insertions++;
			Place(node, Count++);
			Up(node);
		}

		public T Dequeue() {
			T first = First;
			Remove(first);
			return first;
		}

		public void Remove(T node) {
			if (!Contains(node))
				throw new InvalidOperationException("The node is not in the queue.");
			int index = node.QueueIndex;
			T last = nodes[--Count];
			nodes[Count] = null;
			if (index < Count) {
				Place(last, index);
				Down(last);
				Up(last);
			}
		}

		public void UpdatePriority(T node, float priority) {
			node.Priority = priority;
			Up(node);
			Down(node);
		}

		public IEnumerator<T> GetEnumerator() => nodes.Take(Count).GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		bool Before(T a, T b) => a.Priority < b.Priority || a.Priority == b.Priority && a.InsertionIndex < b.InsertionIndex;

		void Place(T node, int index) {
			nodes[index] = node;
			node.QueueIndex = index;
		}

		void Up(T node) {
			while (node.QueueIndex > 0) {
				T parent = nodes[(node.QueueIndex - 1) / 2];
				if (!Before(node, parent))
					return;
				Swap(node, parent);
			}
		}

		void Down(T node) {
			while (true) {
				int left = 2 * node.QueueIndex + 1;
				T smallest = node;
				if (left < Count && Before(nodes[left], smallest))
					smallest = nodes[left];
				if (left + 1 < Count && Before(nodes[left + 1], smallest))
					smallest = nodes[left + 1];
				if (smallest == node)
					return;
				Swap(node, smallest);
			}
		}

		void Swap(T a, T b) {
			int index = a.QueueIndex;
			Place(a, b.QueueIndex);
			Place(b, index);
		}
	}
}
