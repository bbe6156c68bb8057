/*
 * Immutable pair of two generic values with value-based equality. Equals compares both fields
 * through the default comparers, and GetHashCode mixes both field hashes, so pairs with equal
 * values always hash alike and can serve as dictionary or set keys.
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
	internal sealed class AddinScope<A, T1>
	{
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly A propertyValue;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly T1 orderAttributeValue;
		
		[System.Diagnostics.DebuggerHidden]
        public AddinScope(A property, T1 orderAttribute)
        {
        	propertyValue = property;
        	orderAttributeValue = orderAttribute;
        }

		public A property
		{
			get
			{
				return propertyValue;
			}
		}

        public T1 orderAttribute
        {
            get
            {
                return orderAttributeValue;
            }
        }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object obj)
        {
            var other = obj as AddinScope<A, T1>;
            // Returns false for null and for pairs with other type arguments, because the as cast
            // then yields null; two null fields compare equal.
            return other != null && EqualityComparer<A>.Default.Equals(propertyValue, other.propertyValue) && EqualityComparer<T1>.Default.Equals(orderAttributeValue, other.orderAttributeValue);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            unchecked
            {
				// Each field hash is XORed into the running value and then multiplied by a prime,
				// so swapping the two values normally changes the result; a null field contributes
				// 0.
				int hash = ((-2128831035 ^ EqualityComparer<A>.Default.GetHashCode(propertyValue)) * 16777619 ^ EqualityComparer<T1>.Default.GetHashCode(orderAttributeValue)) * 16777619;
				// These shift-add and shift-XOR rounds spread low-bit differences into the high
				// bits, and any overflow wraps silently because the block is unchecked.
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
            return PluginSet.OrderAssistant(3014) + PluginSet.OrderAssistant(92456)
                + this.propertyValue
                + PluginSet.OrderAssistant(92481)
                + this.orderAttributeValue
                + PluginSet.OrderAssistant(92520);
        }
    }
}
