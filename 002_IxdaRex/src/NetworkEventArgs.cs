/*
 * Resets the referenced nullable Guid to null, not to the empty Guid.
 */
using System;
using Seldevel.Settings;

namespace IxdaRex
{
    internal sealed class NetworkEventArgs
    {
        internal static void IncreaseConfig(ref Guid? value)
        {
            value = default(Guid?);
        }
    }
}
