/*
 * Holds an immutable pair of values, exposed as property and orderAttribute, with value equality,
 * a matching hash and a "(first, second)" text form. Equality and hashing both go through the
 * default comparers of A and T1, so pairs that are equal also hash equally.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace IxdaRex
{
    sealed class PaneSet<A, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly A first;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 second;

        [DebuggerHidden]
        public PaneSet(A first, T1 second)
        {
            this.first = first;
            this.second = second;
        }

        public A property
        {
            get
            {
                return this.first;
            }
        }

        public T1 orderAttribute
        {
            get
            {
                return this.second;
            }
        }

        [DebuggerHidden]
        public override bool Equals(object obj)
        {
            PaneSet<A, T1> tuple = obj as PaneSet<A, T1>;
            // The as cast yields null for any other type, including a PaneSet with different type
            // arguments, so such objects are never equal.
            return tuple != null && EqualityComparer<A>.Default.Equals(this.first, tuple.first) && EqualityComparer<T1>.Default.Equals(this.second, tuple.second);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Each member's hash is xored in and multiplied by the same constant, and the
            // shift-add and shift-xor steps that follow spread the bits across the whole int.
            int num = -2128831035;
            num = (num ^ EqualityComparer<A>.Default.GetHashCode(this.first)) * 16777619;
            num = (num ^ EqualityComparer<T1>.Default.GetHashCode(this.second)) * 16777619;
            num += num << 13;
            num ^= num >> 7;
            num += num << 3;
            num ^= num >> 17;
            num += num << 5;
            return num;
        }

        [DebuggerHidden]
        public override string ToString()
        {
            string[] parts = new string[6];
            parts[0] = "(";
            parts[1] = "";
            // Null members render as empty text, so a pair of 1 and null prints as "(1, )".
            parts[2] = (object)this.first != null ? this.first.ToString() : string.Empty;
            parts[3] = ", ";
            parts[4] = (object)this.second != null ? this.second.ToString() : string.Empty;
            parts[5] = ")";
            return string.Concat(parts);
        }
    }
}
