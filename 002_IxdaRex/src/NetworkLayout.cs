/*
 * Casts an object to Action<DateTime>; a delegate of another type throws InvalidCastException.
 */
using System;

namespace IxdaRex
{
    internal sealed class NetworkLayout
    {
        internal static Action<DateTime> IncreaseConfig(object value)
        {
            return (Action<DateTime>)value;
        }
    }
}
