/*
 * Wraps a FastPriorityQueue and passes each IPriorityQueue call straight through. Enqueue differs
 * by growing the capacity when the queue is full. This lets callers add nodes without tracking a
 * maximum size.
 */
using Priority_Queue;
using System;
using System.Collections;
using System.Collections.Generic;
using Seldevel.Model;

namespace IxdaRex
{
	public sealed class DirectoryDesigner<A>: IPriorityQueue<A>, IEnumerable<A>,IEnumerable where A : FastPriorityQueueNode
	{
		public DirectoryDesigner()
		{
		}

		public int Count => this._genericqueue.Count;

        public A First => this._genericqueue.First;

        public void Clear()
		{
			this._genericqueue.Clear();
		}
		
		public bool Contains(A node)
		{
			return this._genericqueue.Contains(node);
		}
		
		public A Dequeue()
		{
			return this._genericqueue.Dequeue();
		}
		
 
		public void Enqueue(A node, float priority)
		{
			if (this._genericqueue.MaxSize == this._genericqueue.Count)
			{
				// The capacity grows by 20% and is rounded, so starting from 10 it becomes 12,
				// then 14 (14.4 rounded), then 17 (16.8 rounded).
				this._genericqueue.Resize((int)Math.Round((double)this._genericqueue.MaxSize * 1.2));
			}
			this._genericqueue.Enqueue(node, priority);
		}
		
		public IEnumerator<A> GetEnumerator()
		{
			return this._genericqueue.GetEnumerator();
		}
		
		public void Remove(A node)
		{
            this._genericqueue.Remove(node);
		}

		public void UpdatePriority(A node, float priority)
		{
            this._genericqueue.UpdatePriority(node, priority);
		}
		
		IEnumerator IEnumerable.GetEnumerator()
		{
			return this._genericqueue.GetEnumerator();
		}
		
		/// <summary>
		/// The initial capacity is 10 nodes, and Enqueue raises it on demand.
		/// </summary>
		private readonly FastPriorityQueue<A> _genericqueue = new FastPriorityQueue<A>(10);
	}
}
