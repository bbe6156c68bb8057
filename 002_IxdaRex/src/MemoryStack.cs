/*
 * Casts an object to EventHandler<BitmapResolver>; a delegate of another type throws
 * InvalidCastException.
 */
using System;

namespace IxdaRex
{
    internal sealed class MemoryStack
    {
        internal static EventHandler<BitmapResolver> IncreaseConfig(object value)
        {
            return (EventHandler<BitmapResolver>)value;
        }
    }
}
