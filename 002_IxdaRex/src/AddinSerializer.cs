/*
 * Returns the length of a UnicastIPAddressInformation array as nuint; a null array throws.
 */
using System;
using System.Net.NetworkInformation;

namespace IxdaRex
{
    sealed class AddinSerializer
    {
        static internal nuint ReplaceRegistry (UnicastIPAddressInformation[] array)
        {
            return (nuint)array.Length;
        }
    }
}
