/*
 * Allocates an IPAddress array of count elements, each null at first.
 */
using System.Net;

namespace IxdaRex
{
    sealed class ClientSet
    {
        static internal IPAddress[] ReplaceRegistry (int count)
        {
            return new IPAddress [count];
        }
    }
}
