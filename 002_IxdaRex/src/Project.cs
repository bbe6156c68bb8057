/*
 * Casts an object to Action<int>; a delegate of another type throws InvalidCastException.
 */
using System;

namespace IxdaRex
{
    internal sealed class Project
    {
        internal static Action<int> IncreaseConfig(object value)
        {
            return (Action<int>)value;
        }
    }
}
