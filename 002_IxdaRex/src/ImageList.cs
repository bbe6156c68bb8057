/*
 * Casts an object to EventHandler<DeviceOptions>; a delegate of another type throws
 * InvalidCastException.
 */
using System;

namespace IxdaRex
{
    internal sealed class ImageList
    {
        internal static EventHandler<DeviceOptions> IncreaseConfig(object value)
        {
            return (EventHandler<DeviceOptions>)value;
        }
    }
}
