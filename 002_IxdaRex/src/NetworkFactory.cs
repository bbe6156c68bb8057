/*
 * Keeps one shared Uri in a static field, null until assigned.
 */
using System;

namespace IxdaRex
{
    internal sealed class NetworkFactory
    {
        internal static Uri addressHandle;
    }
}
