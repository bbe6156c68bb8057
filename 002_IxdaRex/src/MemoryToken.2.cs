using System;
using System.Collections.Generic;

namespace IxdaRex
{
    /// <summary>
    /// A map kept sorted by key, whose keys and values can also be read by position (the sample
    /// sets of a session, keyed by time).
    /// </summary>
    public class MemoryToken<TKey, TValue> : SortedList<TKey, TValue>
    {
        /// <summary>
        /// Adds the pair; when the key is already present, nothing is added and onDuplicate is
        /// called with the pair instead.
        /// </summary>
        public void PrintOptions(TKey key, TValue value, Action<TKey, TValue> onDuplicate)
        {
            if (ContainsKey(key))
                onDuplicate(key, value);
            else
                Add(key, value);
        }

        /// <summary>
        /// Removes count entries starting at position index.
        /// </summary>
        public void PrintOptions(int index, int count)
        {
            for (int i = 0; i < count; i++)
                RemoveAt(index);
        }
    }
}
