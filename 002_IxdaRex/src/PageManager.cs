/*
 * Resets the referenced nullable nfloat to null, so HasValue becomes false.
 */
using System;
using System.Net.NetworkInformation;

namespace IxdaRex
{
    internal sealed class PageManager
    {
        internal static void IncreaseConfig(ref nfloat? value)
        {
            value = default(nfloat?);
        }
    }
}
