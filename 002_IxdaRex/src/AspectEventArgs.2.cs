/*
 * Clears the referenced nullable TimeSpan so that it holds no value.
 */
using System;

namespace IxdaRex
{
    internal static class AspectEventArgs
    {
        internal static void IncreaseConfig(ref TimeSpan? value)
        {
            value = default(TimeSpan?);
        }
    }
}
