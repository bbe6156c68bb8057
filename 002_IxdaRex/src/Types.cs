/*
 * Two immutable generic classes that each hold a pair of values, expose them through getters and
 * give value semantics. Equals compares both fields with each type's default comparer, GetHashCode
 * folds both field hashes into one mixed int, and ToString assembles its text from six pieces. The
 * two classes share this code and differ in member names and two string indices.
 */
using System;
using System.Collections.Generic;

namespace IxdaRex
{
    /// <summary>
    /// Instances with equal fields compare equal and hash alike, so they can serve as dictionary or
    /// set keys.
    /// </summary>
    internal sealed class EmulatorEventArgs<A, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        readonly A propertyValue;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        readonly T1 orderAttributeValue;

        [System.Diagnostics.DebuggerHidden]
        public EmulatorEventArgs(A property, T1 orderAttribute)
        {
            propertyValue = property;
            orderAttributeValue = orderAttribute;
        }

        public A property { get { return propertyValue; } }

        public T1 orderAttribute { get { return orderAttributeValue; } }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object obj)
        {
            // The as-cast yields null for null, for other classes and for other type arguments,
            // making those unequal; the default comparers handle null field values.
            EmulatorEventArgs<A, T1> other = obj as EmulatorEventArgs<A, T1>;
            return other != null && System.Collections.Generic.EqualityComparer<A>.Default.Equals(propertyValue, other.propertyValue) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(orderAttributeValue, other.orderAttributeValue);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // From a fixed seed, XORs in the first field's hash and multiplies by 16777619, then
            // repeats for the second field.
            int hash = ((-2128831035 ^ System.Collections.Generic.EqualityComparer<A>.Default.GetHashCode(propertyValue)) * 16777619 ^ System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(orderAttributeValue)) * 16777619;
            // The shift-add and shift-XOR rounds spread both field hashes across the whole int, so
            // a change in either field alters many bits.
            hash += hash << 13;
            hash ^= hash >> 7;
            hash += hash << 3;
            hash ^= hash >> 17;
            hash += hash << 5;
            return hash;
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // Fixed ContextTree strings at slots 0, 1, 3 and 5 surround the two field texts at 2
            // and 4.
            string[] parts = AssemblyStack.ReplaceRegistry(6);
            parts[0] = ContextTree.ReplaceRegistry(3110);
            parts[1] = ContextTree.ReplaceRegistry(93456);
            // A null field contributes an empty string instead of throwing.
            parts[2] = propertyValue != null ? propertyValue.ToString() : string.Empty;
            parts[3] = ContextTree.ReplaceRegistry(93481);
            parts[4] = orderAttributeValue != null ? orderAttributeValue.ToString() : string.Empty;
            parts[5] = ContextTree.ReplaceRegistry(93520);
            // BitmapQueue.ReplaceRegistry turns the six pieces into the returned text.
            return BitmapQueue.ReplaceRegistry(parts);
        }
    }

    /// <summary>
    /// Same behaviour as EmulatorEventArgs, with its pair exposed as Num and Hex and its own middle
    /// strings in ToString.
    /// </summary>
    internal sealed class ResourceOptions<A, T1>
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        readonly A numValue;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        readonly T1 hexValue;

        [System.Diagnostics.DebuggerHidden]
        public ResourceOptions(A num, T1 hex)
        {
            numValue = num;
            hexValue = hex;
        }

        public A Num { get { return numValue; } }

        public T1 Hex { get { return hexValue; } }

        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object obj)
        {
            ResourceOptions<A, T1> other = obj as ResourceOptions<A, T1>;
            return other != null && System.Collections.Generic.EqualityComparer<A>.Default.Equals(numValue, other.numValue) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(hexValue, other.hexValue);
        }

        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            int hash = ((-2128831035 ^ System.Collections.Generic.EqualityComparer<A>.Default.GetHashCode(numValue)) * 16777619 ^ System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(hexValue)) * 16777619;
            hash += hash << 13;
            hash ^= hash >> 7;
            hash += hash << 3;
            hash ^= hash >> 17;
            hash += hash << 5;
            return hash;
        }

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            string[] parts = AssemblyStack.ReplaceRegistry(6);
            parts[0] = ContextTree.ReplaceRegistry(3110);
            parts[1] = ContextTree.ReplaceRegistry(93525);
            parts[2] = numValue != null ? numValue.ToString() : string.Empty;
            parts[3] = ContextTree.ReplaceRegistry(93540);
            parts[4] = hexValue != null ? hexValue.ToString() : string.Empty;
            parts[5] = ContextTree.ReplaceRegistry(93520);
            return BitmapQueue.ReplaceRegistry(parts);
        }
    }
}
