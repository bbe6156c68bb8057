/*
 * Holds an immutable pair of a ColType and an Asc value, with value equality, a mixed hash, and a
 * text form built from string pieces that ContextTree looks up.
 */
using System;
using System.Collections.Generic;

namespace IxdaRex
{
    internal sealed class ProcessHelper<A, T1>
    {
        public ProcessHelper(A colType, T1 asc)
        {
            ColType = colType;
            Asc = asc;
        }

        public A ColType { get; }

        public T1 Asc { get; }

        public override bool Equals(object obj)
        {
            // A null or non-ProcessHelper argument gives false; the members are compared with
            // their default equality comparers, the same ones GetHashCode uses, so equal objects
            // hash alike.
            var that = obj as ProcessHelper<A, T1>;
            return that != null && EqualityComparer<A>.Default.Equals(ColType, that.ColType) && EqualityComparer<T1>.Default.Equals(Asc, that.Asc);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Each member hash is XORed in and then multiplied by 16777619; the shift-add and
                // shift-XOR steps that follow spread bits across the word, and unchecked lets the
                // multiplications wrap.
                int hash = (-2128831035 ^ EqualityComparer<A>.Default.GetHashCode(ColType)) * 16777619;
                hash = (hash ^ EqualityComparer<T1>.Default.GetHashCode(Asc)) * 16777619;
                hash += hash << 13;
                hash ^= hash >> 7;
                hash += hash << 3;
                hash ^= hash >> 17;
                hash += hash << 5;
                return hash;
            }
        }

        public override string ToString()
        {
            string[] parts = AssemblyStack.ReplaceRegistry(6);
            parts[0] = ContextTree.ReplaceRegistry(3110);
            parts[1] = ContextTree.ReplaceRegistry(101689);
            // Null members appear as empty strings between the fixed pieces taken from
            // ContextTree.
            parts[2] = ColType != null ? ColType.ToString() : string.Empty;
            parts[3] = ContextTree.ReplaceRegistry(101712);
            parts[4] = Asc != null ? Asc.ToString() : string.Empty;
            parts[5] = ContextTree.ReplaceRegistry(93520);
            return BitmapQueue.ReplaceRegistry(parts);
        }
    }
}
