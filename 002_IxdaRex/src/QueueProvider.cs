/*
 * An immutable generic pair whose two fields are set once in the constructor and exposed through
 * read-only properties. Equality, hashing and text all derive from both fields together, so equal
 * pairs hash alike and can serve as dictionary keys.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace IxdaRex
{
	internal sealed class QueueProvider<A, T1>
	{
		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		readonly A urlHeader;

		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		readonly T1 orderAttributeValue;

		[DebuggerHidden]
		public QueueProvider( A first, T1 second )
		{
			this.urlHeader = first;
			this.orderAttributeValue = second;
		}

		public A property
		{
			get
			{
				return this.urlHeader;
			}
		}

		public T1 orderAttribute
		{
			get
			{
				return this.orderAttributeValue;
			}
		}

		[DebuggerHidden]
		public override bool Equals( object obj )
		{
			// The as cast yields null for null or for a different generic instantiation, so either
			// returns false.
			var other = obj as QueueProvider<A, T1>;

			return other != null
				&& EqualityComparer<A>.Default.Equals( this.urlHeader, other.urlHeader )
				&& EqualityComparer<T1>.Default.Equals( this.orderAttributeValue, other.orderAttributeValue );
		}

		[DebuggerHidden]
		public override int GetHashCode()
		{
			unchecked
			{
				// Starts from a fixed seed, then XORs each field's hash and multiplies by a fixed
				// prime with wraparound. A null field contributes 0.
				var hashCode = -2128831035;
				hashCode = ( hashCode ^ EqualityComparer<A>.Default.GetHashCode( this.urlHeader ) ) * 16777619;
				hashCode = ( hashCode ^ EqualityComparer<T1>.Default.GetHashCode( this.orderAttributeValue ) ) * 16777619;

				// This adds avalanche mixing. Adding hashCode << 13 equals multiplying by 8193
				// modulo 2^32, and >> on int copies the sign bit.
				hashCode += ( hashCode << 13 );
				hashCode ^= ( hashCode >> 7 );
				hashCode += ( hashCode << 3 );
				hashCode ^= ( hashCode >> 17 );
				hashCode += ( hashCode << 5 );

				return hashCode;
			}

		}

		[DebuggerHidden]
		public override string ToString()
		{
			// Null fields render as empty text; property 1 with a null orderAttribute gives "{
			// property = 1, orderAttribute =  }".
			return "{ "
				+ "property = " + ( this.urlHeader == null ? string.Empty : this.urlHeader.ToString() ) + ", "
				+ "orderAttribute = " + ( this.orderAttributeValue == null ? string.Empty : this.orderAttributeValue.ToString() )
				+ " }";
		}
	}
}
