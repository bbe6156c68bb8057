/*
 * A dictionary of at most capacity entries that evicts the least-read entry when full. Each key
 * has a ConditionCollection node in usageQueue whose priority counts reads through the indexer
 * getter, starting at 0. When Count has reached capacity, AddItem dequeues the lowest-count node
 * and drops its key before inserting. ContainsKey, TryGetValue and Contains do not count as reads.
 */
using System;

using System.Collections.Generic;
using System.Linq;

using Priority_Queue;

namespace IxdaRex
{
    public sealed class PluginScope<A, T1> : OutlineConverter<A, T1>
    {
        public sealed class ConditionCollection : FastPriorityQueueNode
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private A itemKey;
            public ConditionCollection(A key)
            {
                ItemKey = key;
            }
            public A ItemKey
            {
                get { return itemKey; }
                set { itemKey = value; }
            }
        }
        private readonly IDictionary<A, ConditionCollection> nodes;
        private readonly FastPriorityQueue<ConditionCollection> usageQueue;
        /// <summary>
        /// Also the fixed size of usageQueue; evicting before each insert keeps the node count
        /// within it.
        /// </summary>
        private readonly int capacity;
        public PluginScope( int capacity ) : base( new Dictionary<A, T1>( capacity ) )
        {
            this.capacity = capacity;
            usageQueue = new FastPriorityQueue<ConditionCollection>( capacity );
            nodes = new Dictionary<A, ConditionCollection>( capacity );
        }
        private void Touch( A key )
        {
            var node = nodes[key];
            // Each indexer read adds one, moving the key later in the lowest-first eviction order.
            usageQueue.UpdatePriority( node, node.Priority + 1.0f );
        }
        private void AddItem( A key, T1 value )
        {
            if( base.Items.ContainsKey( key ) )
                throw new ArgumentException(BuilderResolver.IncreaseConfig(88550)) { Data = { { BuilderResolver.IncreaseConfig(88637), key } } };

            // Example: with capacity 2, holding a (read 3 times, priority 3) and b (never read,
            // priority 0), adding c dequeues b and removes it before c is inserted at priority 0.
            if( base.Items.Count == capacity )
            {
                var evicted = usageQueue.Dequeue();
                nodes.Remove( evicted.ItemKey );
                base.Items.Remove( evicted.ItemKey );
            }

            base.Items.Add( key, value );
            var node = new ConditionCollection( key );
            usageQueue.Enqueue( node, 0.0f );
            nodes.Add( key, node );
        }
        public override void Add( A key, T1 value )
        {
            WithWriteLock( ()=>AddItem( key, value ) );
        }
        public override void Add( KeyValuePair<A, T1> item )
        {
            Add( item.Key, item.Value );
        }
        public override bool Remove( A key )
        {
            return WithWriteLock( () =>
            {
                // Throws KeyNotFoundException when the key is absent, rather than returning false.
                var node = nodes[ key ];
                nodes.Remove( key );
                usageQueue.Remove( node );
                return base.Items.Remove( key );
            } );
        }
        public override void Clear()
        {
            WithWriteLock( ClearItems );
        }
        public override bool Remove( KeyValuePair<A, T1> item )
        {
            return Remove( item.Key );
        }
        private T1 GetItem( A key )
        {
            var value = base.Items[ key ];
            Touch( key );
            return value;
        }
        public override T1 this[ A key ]
        {
            get { return WithWriteLock( ()=>GetItem( key ) ); }
            // The setter does not change the read count.
            set { WithWriteLock( () => base.Items[ key ] = value ); }
        }
        public override bool ContainsKey( A key )
        {
            // Upgradeable mode admits one thread at a time, so these read-only lookups run one
            // after another.
            return WithUpgradeableReadLock( ()=> base.Items.ContainsKey( key ) );
        }
        public override bool TryGetValue( A key, out T1 value )
        {
            T1 found = default(T1);
            var result = WithUpgradeableReadLock( () => base.Items.TryGetValue( key, out found ) );
            value = found;
            return result;
        }
        public override bool Contains( KeyValuePair<A, T1> item )
        {
            return WithUpgradeableReadLock( () => base.Items.Contains( item ) );
        }
        /// <summary>
        /// Add-or-update in one write lock: updating does not count as a read, and adding may evict
        /// just as AddItem does. The factories run inside the lock and must not call back into this
        /// instance.
        /// </summary>
        public override T1 IncreaseConfig( A key, Func<A, T1> addFactory, Func<A, T1, T1> updateFactory )
        {
            return WithWriteLock( () =>
            {
                T1 t1;
                if( base.Items.TryGetValue( key, out t1 ) )
                {
                    t1 = updateFactory(key, t1);
                    base.Items[ key ] = t1;
                    return t1;
                }
                else
                {
                    t1 = addFactory( key );
                    AddItem( key, t1 );
                    return t1;
                }
            } );
        }
        private void ClearItems()
        {
            nodes.Clear();
            usageQueue.Clear();
            base.Items.Clear();
        }
    }
}
