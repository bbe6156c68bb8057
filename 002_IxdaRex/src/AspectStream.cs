/*
 * Returns the length of an IPAddress array as nuint; null throws.
 */
using System;
using System.Net;

namespace IxdaRex
{
    internal static class AspectStream
    {
        internal static nuint IncreaseConfig(IPAddress[] items)
        {
            return (nuint)items.Length;
        }
    }
}
