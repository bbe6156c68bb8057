/*
 * Wraps a FastPriorityQueue, which has a fixed capacity, and grows it when it is full so that
 * callers can enqueue without sizing it first. The other members pass straight through to the
 * wrapped queue.
 */
using System;
using System.Collections.Generic;
using Priority_Queue;

namespace IxdaRex
{
	public sealed class RegistryList<T> : IPriorityQueue<T>, IEnumerable<T>, System.Collections.IEnumerable where T : FastPriorityQueueNode
	{
		private readonly FastPriorityQueue<T> queue = new FastPriorityQueue<T>(10);

		public RegistryList()
		{
		}

		public int Count => queue.Count;

		/// <summary>
		/// Returns the node with the smallest priority, which is the one Dequeue removes next.
		/// </summary>
		public T First => queue.First;

		public void Clear()
		{
			queue.Clear();
		}

		public bool Contains(T node)
		{
			return queue.Contains(node);
		}

		public T Dequeue()
		{
			return queue.Dequeue();
		}

		public void Enqueue(T node, double priority)
		{
			if (queue.MaxSize == queue.Count)
			{
				// Grows the capacity by 20 percent, rounded: 10 becomes 12, then 14, then 17.
				queue.Resize((int)Math.Round((double)queue.MaxSize * 1.2));
			}
			queue.Enqueue(node, priority);
		}

		public IEnumerator<T> GetEnumerator()
		{
			return queue.GetEnumerator();
		}

		public void Remove(T node)
		{
			queue.Remove(node);
		}

		public void UpdatePriority(T node, double priority)
		{
			queue.UpdatePriority(node, priority);
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return queue.GetEnumerator();
		}
	}
}
