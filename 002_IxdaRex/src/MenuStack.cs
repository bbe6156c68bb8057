/*
 * Casts an object to Action<BitmapInfo>; a delegate of another type throws InvalidCastException.
 */
using System;

namespace IxdaRex
{
    internal sealed class MenuStack
    {
        internal static Action<BitmapInfo> IncreaseConfig(object value)
        {
            return (Action<BitmapInfo>)value;
        }
    }
}
