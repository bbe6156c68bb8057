/*
 * Casts an object to Action<AddinConverter>; a delegate of another type throws
 * InvalidCastException.
 */
using System;

namespace IxdaRex
{
    internal sealed class MenuContext
    {
        internal static Action<AddinConverter> IncreaseConfig(object value)
        {
            return (Action<AddinConverter>)value;
        }
    }
}
