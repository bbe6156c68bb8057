/*
 * Abstract base for dictionaries whose entries are guarded by one ReaderWriterLockSlim. Subclasses
 * implement the mutating and lookup members and wrap their bodies in the WithReadLock,
 * WithWriteLock and WithUpgradeableReadLock helpers. This class supplies Keys, Values, Count,
 * IsReadOnly, CopyTo and enumeration over Items under a read lock. Items is the dictionary passed
 * to the constructor, and subclasses read and change it directly.
 */
using System;

using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace IxdaRex
{
    public abstract class OutlineConverter<A, T1> : Toolbox<A, T1>, IDictionary<A, T1>, WindowSerializer
    {
        protected readonly IDictionary<A, T1> Items;
        /// <summary>
        /// Created with the default no-recursion policy. A thread that already holds the write lock
        /// and calls back into any locked member, for example Count, gets a LockRecursionException.
        /// The only nesting allowed is going from upgradeable read to write.
        /// </summary>
        private readonly ReaderWriterLockSlim itemsLock;
        public abstract T1 IncreaseConfig( A key, Func<A, T1> addFactory, Func<A, T1, T1> updateFactory );
        public abstract bool ContainsKey( A key );
        public abstract void Add( A key, T1 value );
        public abstract bool Remove( A key );
        public abstract bool TryGetValue( A key, out T1 value );
        public abstract void Add( KeyValuePair<A, T1> item );
        public abstract void Clear();
        public abstract bool Contains( KeyValuePair<A, T1> item );
        public abstract bool Remove( KeyValuePair<A, T1> item );
        public abstract T1 this[ A key ] { set; get; }
        public OutlineConverter( Dictionary<A, T1> items )
        {
            itemsLock = new ReaderWriterLockSlim();
            Items = items;
        }
        protected void WithReadLock( Action action )
        {
            itemsLock.EnterReadLock();

            try
            {
                action();
            }
            finally
            {
                itemsLock.ExitReadLock();
            }
        }
        protected T0 WithReadLock< T0 >( Func< T0 > func )
        {
            itemsLock.EnterReadLock();

            try
            {
                return func();
            }
            finally
            {
                itemsLock.ExitReadLock();
            }
        }
        protected void WithWriteLock( Action action )
        {
            itemsLock.EnterWriteLock();

            try
            {
                action();
            }
            finally
            {
                itemsLock.ExitWriteLock();
            }
        }
        protected T0 WithWriteLock< T0 >( Func< T0 > func )
        {
            itemsLock.EnterWriteLock();

            try
            {
                return func();
            }
            finally
            {
                itemsLock.ExitWriteLock();
            }
        }
        /// <summary>
        /// Only one thread at a time may hold upgradeable mode, so callers of this helper run one
        /// after another even when they only read. Inside func the thread may still take the write
        /// lock.
        /// </summary>
        protected T0 WithUpgradeableReadLock< T0 >( Func< T0 > func )
        {
            itemsLock.EnterUpgradeableReadLock();

            try
            {
                return func();
            }
            finally
            {
                itemsLock.ExitUpgradeableReadLock();
            }
        }
        /// <summary>
        /// No-op hook; PackageQueue overrides it to purge expired entries.
        /// </summary>
        public virtual void RebuildControl() { }
        /// <summary>
        /// Keys and Values return Items' own collections, and the enumerators come straight from
        /// Items. The lock is released as soon as the getter returns, so iterating them is not
        /// covered by it.
        /// </summary>
        public ICollection<A> Keys { get { return WithReadLock( GetKeys ); } }
        public ICollection<T1> Values { get { return WithReadLock( GetValues ); } }
        public int Count { get { return WithReadLock( GetCount ); } }
        public bool IsReadOnly { get { return WithReadLock( GetIsReadOnly ); } }
        public void CopyTo( KeyValuePair<A, T1>[] array, int arrayIndex )
        {
            WithReadLock( () => Items.CopyTo( array, arrayIndex ) );
        }
        public IEnumerator<KeyValuePair<A, T1>> GetEnumerator()
        {
            return WithReadLock( GetItemsEnumerator );
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return WithReadLock( GetNonGenericItemsEnumerator );
        }
        private ICollection<A> GetKeys() { return Items.Keys; }
        private ICollection<T1> GetValues() { return Items.Values; }
        private int GetCount() { return Items.Count; }
        private bool GetIsReadOnly() { return Items.IsReadOnly; }
        private IEnumerator<KeyValuePair<A, T1>> GetItemsEnumerator() { return Items.GetEnumerator(); }
        private IEnumerator<KeyValuePair<A, T1>> GetNonGenericItemsEnumerator() { return Items.GetEnumerator(); }
    }
}
