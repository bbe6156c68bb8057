/*
 * Casts an object to Action<ViewToken>; other types throw InvalidCastException.
 */
using System;

namespace IxdaRex
{
    sealed class ClientType
    {
        static internal Action<ViewToken> ReplaceRegistry (object o)
        {
            return (Action<ViewToken>)o;
        }
    }
}
