/*
 * Casts an object to a Dictionary from Thread to StackTrace; other types, including dictionaries
 * with other type arguments, throw InvalidCastException.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace IxdaRex
{
    sealed class ClientEventArgs
    {
        static internal Dictionary<Thread, StackTrace> ReplaceRegistry (object o)
        {
            return (Dictionary<Thread, StackTrace>)o;
        }
    }
}
