/*
 * Returns a PacketInformation array's length as nuint; a null array throws.
 */
using System;
using Seldevel.PacketGenerator;

namespace IxdaRex
{
    sealed class BookmarkService
    {
        static internal nuint ReplaceRegistry (PacketInformation[] array)
        {
            return (nuint)array.Length;
        }
    }
}
