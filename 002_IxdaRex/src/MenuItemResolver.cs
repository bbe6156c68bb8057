/*
 * Immutable pair of a ColType and an Asc value with value equality, hashed by the same steps as
 * AddinScope. Two instances built from equal values therefore compare equal and share a hash code,
 * which lets them act as lookup keys.
 */
using System;
using System.Collections.Generic;

namespace IxdaRex
{
	/// <summary>
	/// A packed two-property range value at which ranges of values can
	/// be strategized.
	/// Provides light-weight equals and hash code primitives.
	/// </summary>
	internal sealed class MenuItemResolver<A, T1>
	{
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly A colTypeValue;
		
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly T1 ascValue;

		[System.Diagnostics.DebuggerHidden]
        public MenuItemResolver(A colType, T1 asc)
        {
        	colTypeValue = colType;
        	ascValue = asc;
        }

		public A ColType
		{
			get
			{
				return colTypeValue;
			}
		}

        public T1 Asc
        {
            get
            {
                return ascValue;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object obj)
        {
            var other = obj as MenuItemResolver<A, T1>;
            // Null and instances with other type arguments fail the as cast and return false; both
            // fields must match under their default comparers.
            return other != null && EqualityComparer<A>.Default.Equals(colTypeValue, other.colTypeValue) && EqualityComparer<T1>.Default.Equals(ascValue, other.ascValue);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            unchecked
            {
				// Combines the two field hashes in order, XOR and then multiply per field, so the
				// pair (a, b) normally hashes differently from (b, a); a null field adds 0.
				int hash = ((-2128831035 ^ EqualityComparer<A>.Default.GetHashCode(colTypeValue)) * 16777619 ^ EqualityComparer<T1>.Default.GetHashCode(ascValue)) * 16777619;
				// The avalanche rounds spread small input differences across all 32 bits, and
				// overflow wraps because the block is unchecked.
				hash += hash << 13;
				hash ^= hash >> 7;
				hash += hash << 3;
				hash ^= hash >> 17;
				hash += hash << 5;
				
				return hash;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // Places the two values between fixed text pieces looked up from PluginSet; a null
            // value appears as empty text in the result.
            return PluginSet.OrderAssistant(3014) + PluginSet.OrderAssistant(100657)
                + this.colTypeValue
                + PluginSet.OrderAssistant(100680)
                + this.ascValue
                + PluginSet.OrderAssistant(92520);
        }
    }
}
