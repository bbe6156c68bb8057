/*
 * Casts an object to Action<Exception>; a delegate of another type throws InvalidCastException.
 */
using System;

namespace IxdaRex
{
    internal sealed class SelectionSet
    {
        internal static Action<Exception> IncreaseConfig(object value)
        {
            return (Action<Exception>)value;
        }
    }
}
