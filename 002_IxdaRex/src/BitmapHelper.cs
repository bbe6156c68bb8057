/*
 * Returns the length of an NSView array as nuint; a null array throws.
 */
using System;
using AppKit;

namespace IxdaRex
{
    internal static class BitmapHelper
    {
        internal static nuint IncreaseConfig(NSView[] items)
        {
            return (nuint)items.Length;
        }
    }
}
