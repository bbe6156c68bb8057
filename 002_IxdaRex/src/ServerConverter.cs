/*
 * Wraps a FastPriorityQueue that grows itself when full, so callers never size it. Every other
 * member passes straight through to the inner queue, which starts with room for ten nodes.
 */
using System;
using System.Collections.Generic;
using Priority_Queue;

namespace IxdaRex
{
    public sealed class ServerConverter<A> : IPriorityQueue<A>
        where A : FastPriorityQueueNode
    {
        private readonly FastPriorityQueue<A> queue = new FastPriorityQueue<A>(10);

        public ServerConverter()
        { }

        public int Count => queue.Count;
        public A First => queue.First;
        public void Clear()
        {
            queue.Clear();
        }

        public bool Contains(A node)
        {
            return queue.Contains(node);
        }

        public A Dequeue()
        {
            return queue.Dequeue();
        }

        public void Enqueue(A node, double priority)
        {
            // A full queue grows by a fifth, rounded, before the node is added: 10 becomes 12,
            // then 14 (14.4 rounded), then 17 (16.8 rounded).
            if (queue.MaxSize == queue.Count)
            {
                queue.Resize((int)Math.Round(queue.MaxSize * 1.2));
            }
            queue.Enqueue(node, priority);
        }

        public IEnumerator<A> GetEnumerator()
        {
            return queue.GetEnumerator();
        }

        public void Remove(A node)
        {
            queue.Remove(node);
        }

        public void UpdatePriority(A node, double priority)
        {
            queue.UpdatePriority(node, priority);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return queue.GetEnumerator();
        }
    }
}
