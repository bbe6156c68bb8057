/*
 * Returns a NetworkInterface array's length as nuint; a null array throws NullReferenceException.
 */
using System;
using System.Net.NetworkInformation;

namespace IxdaRex
{
    sealed class ConnectionEventArgs
    {
        static internal nuint ReplaceRegistry (NetworkInterface[] array)
        {
            return (nuint)array.Length;
        }
    }
}
