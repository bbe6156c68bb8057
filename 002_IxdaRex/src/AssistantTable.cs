/*
 * Pairs a key list and a value list by index into a SortedList ordered by key. ToSortedList wraps
 * the two lists in Pane, an IDictionary view that holds no entries of its own, and passes it to
 * the SortedList constructor, which copies the pairs out through Pane's Keys and Values and sorts
 * them.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace IxdaRex
{
	public static class AssistantTable
	{	public static SortedList<Key, T1> ToSortedList<Key, T1>(List<Key> keys, List<T1> values)
		{return new SortedList<Key, T1>(new Pane<Key, T1>(keys, values)); }    //toSortedList
		/// <summary>
		/// Count comes from the key list alone, so both lists need the same length for keys and
		/// values to line up. The indexer and TryGetValue throw, the mutators do nothing, and the
		/// lookups return false or null.
		/// </summary>
		public sealed class Pane<Key, T1> : IDictionary<Key, T1>{IList<Key> keyList; IList<T1> valueList;
			[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
			bool readOnly=false;
			public Pane(IList<Key> keys, IList<T1> values)
			{keyList = keys;valueList = values;}
			public int Count
			{get { return keyList.Count; } }
			public ICollection<Key> Keys
			{get { return keyList; } }
			public ICollection<T1> Values
			{get { return valueList; } }

			public T1 this[Key key]{get { throw new NotSupportedException(); }
				set {throw new NotSupportedException(); }}
			/// <summary>
			/// Only stores the flag; none of the other members read it.
			/// </summary>
			public bool IsReadOnly
			{get {return readOnly;}set {readOnly = value;}}
			public void Add(KeyValuePair<Key, T1> item)
			{}
			public void Add(Key key, T1 value)
			{}
			public void Clear()
			{}
			public bool Contains(KeyValuePair<Key, T1> item)
			{return false;}
			public bool ContainsKey(Key key)
			{return false;}
			public void CopyTo(KeyValuePair<Key, T1>[] array, int arrayIndex)
			{}
			public IEnumerator<KeyValuePair<Key, T1>> GetEnumerator()
			{return null;}
			public bool Remove(KeyValuePair<Key, T1> item)
			{return false;}
			public bool Remove(Key key)
			{return false;}

			IEnumerator IEnumerable.GetEnumerator()
			{return null; }
			public bool TryGetValue(Key key, out T1 value)
			{throw new NotSupportedException(); } } }
}
