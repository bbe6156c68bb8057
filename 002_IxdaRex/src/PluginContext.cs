/*
 * Shared DateTime array; it is null until some code creates it.
 */
using System;

namespace IxdaRex
{
    internal sealed class PluginContext
    {
        internal static DateTime[] addressHandle;
    }
}
