/*
 * A dictionary whose entries are dropped once they have gone unread for longer than timeToLive.
 * Each key has a CommandSite node in expiryQueue whose priority is the UtcNow tick count when the
 * entry was added or last read through the indexer. RemoveExpired runs under the write lock before
 * Contains, ContainsKey and TryGetValue answer, and on RebuildControl. The instance registers
 * itself with DiskConverter.Default when constructed.
 */
using System;
using System.Collections.Generic;
using Priority_Queue;

namespace IxdaRex
{
	public sealed class PackageQueue<A, T1> : OutlineConverter<A, T1>
	{
        private sealed class CommandSite : FastPriorityQueueNode
        {
			[System.Diagnostics.DebuggerBrowsable( System.Diagnostics.DebuggerBrowsableState.Never )]
            private A target;
            public CommandSite(A key)
            {
                Target = key;
            }
            public A Target
            {
                get { return target; }
                set { target = value; }
            }
        }
        private readonly TimeSpan timeToLive;
        private readonly DirectoryDesigner<CommandSite> expiryQueue;
        /// <summary>
        /// Must hold the same keys as Items; AddItem, Remove, RemoveExpired and ClearItems change
        /// both together.
        /// </summary>
        private readonly IDictionary<A, CommandSite> nodes;
        public PackageQueue( TimeSpan timeToLive ) : base( new Dictionary<A, T1>( ) )
		{
			this.timeToLive = timeToLive;
            expiryQueue = new DirectoryDesigner<CommandSite>();
            nodes = new Dictionary<A, CommandSite>();
            DiskConverter.Default.Register( this );
		}
		private void Touch( A key )
		{
			var node = nodes[ key ];
			expiryQueue.UpdatePriority( node, DateTime.UtcNow.Ticks );
		}
		private void AddItem( A key, T1 value )
		{
			if( base.Items.ContainsKey( key ) )
				throw new ArgumentException(BuilderResolver.IncreaseConfig(88550)) { Data = { { BuilderResolver.IncreaseConfig(88637), key } } };

			base.Items.Add( key, value );
			var node = new CommandSite( key );
			nodes.Add( key, node );
			expiryQueue.Enqueue( node, DateTime.UtcNow.Ticks );
		}
		private T1 GetItem( A key )
		{
			var value = base.Items[ key ];
			Touch( key );
			return value;
		}
		public override T1 this[ A key ]
		{
			get { return WithWriteLock( () => GetItem( key ) ); }
            // Writes Items only and leaves the entry's expiry time unchanged.
            set{WithWriteLock(()=>base.Items[key]=value);}
		}
		public override void Add( KeyValuePair<A, T1> item ) { Add( item.Key, item.Value ); }
		public override void Add( A key, T1 value ) { WithWriteLock( () => AddItem( key, value ) ); }
        /// <summary>
        /// Add-or-update in one write lock: updateFactory's result keeps the old timestamp, while
        /// addFactory's result is stamped now. Both factories run inside the lock, so calling back
        /// into this instance throws LockRecursionException.
        /// </summary>
        public override T1 IncreaseConfig( A key, Func<A, T1> addFactory, Func<A, T1, T1> updateFactory )
        {
            return WithWriteLock( () =>
            {
                T1 t1;
                if( base.Items.TryGetValue( key, out t1 ) )
                {
                    t1 = updateFactory(key,t1);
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
		public override void Clear()
		{
			WithWriteLock(ClearItems);
		}
		public override bool Contains( KeyValuePair<A, T1> item )
		{
			// Purges by upgrading to the write lock, then reads while still in upgradeable mode.
			return WithUpgradeableReadLock( () =>
			{
				WithWriteLock( RemoveExpired );
				return base.Items.Contains( item );
			} );
		}
		public override bool ContainsKey( A key )
		{
			return WithUpgradeableReadLock( () =>
			{
				WithWriteLock( RemoveExpired );
				return nodes.ContainsKey( key );
			} );
		}
		public override bool Remove( KeyValuePair<A, T1> item ) { return Remove( item.Key ); }
		/// <summary>
		/// An unknown or already expired key makes nodes[key] throw KeyNotFoundException instead of
		/// returning false.
		/// </summary>
		public override bool Remove( A key )
		{
			return WithWriteLock( () =>
			{
				var node = nodes[ key ];
				nodes.Remove( key );
				expiryQueue.Remove( node );
				return base.Items.Remove( key );
			} );
		}
		public override bool TryGetValue( A key, out T1 value )
		{
			var found = default( T1 );
			var result = WithUpgradeableReadLock( () =>
			{
				WithWriteLock( RemoveExpired );
				return base.Items.TryGetValue( key, out found );
			} );
			value = found;
			return result;
		}
        public override void RebuildControl() {WithWriteLock(RemoveExpired);}

        private void ClearItems()
		{
			nodes.Clear();
			expiryQueue.Clear();
			base.Items.Clear();
		}
		/// <summary>
		/// Relies on expiryQueue yielding the oldest timestamp first and stops at the first fresh
		/// node. Example: with a 10-minute timeToLive, an entry last read 11 minutes ago is below
		/// the cutoff of now minus 10 minutes and is removed, while one read 9 minutes ago stays.
		/// </summary>
		private void RemoveExpired()
		{
			var cutoff = DateTime.UtcNow.Subtract(timeToLive).Ticks;
            while( expiryQueue.Count>0 && expiryQueue.First.Priority<cutoff)
            {
                var expired = expiryQueue.Dequeue();
                nodes.Remove(expired.Target);
                base.Items.Remove(expired.Target);
            }
        }
	}
}
