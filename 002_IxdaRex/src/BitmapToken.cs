/*
 * Casts an object to an Action taking AssemblyAttribute; null passes through unchanged.
 */
using System;

namespace IxdaRex
{
    internal static class BitmapToken
    {
        internal static Action<AssemblyAttribute> IncreaseConfig(object value)
        {
            return (Action<AssemblyAttribute>)value;
        }
    }
}
