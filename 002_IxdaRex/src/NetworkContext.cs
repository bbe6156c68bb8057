/*
 * Returns an EncodingInfo array's length as nuint; a null array throws.
 */
using System;
using System.Text;

namespace IxdaRex
{
    sealed class NetworkContext
    {
        static internal nuint ReplaceRegistry (EncodingInfo[] array)
        {
            return (nuint)array.Length;
        }
    }
}
