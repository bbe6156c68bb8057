/*
 * Returns the element count of an NSMenuItem array as nuint; a null array throws.
 */
using System;
using AppKit;

namespace IxdaRex
{
    internal sealed class ResourceQueue
    {
        internal static nuint IncreaseConfig(NSMenuItem[] items)
        {
            return (nuint)items.Length;
        }
    }
}
