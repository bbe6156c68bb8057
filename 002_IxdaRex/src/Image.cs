/*
 * Casts an object to a dictionary mapping each Thread to a StackTrace; any other runtime type
 * throws InvalidCastException.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace IxdaRex
{
    internal sealed class Image
    {
        internal static Dictionary<Thread, StackTrace> IncreaseConfig(object value)
        {
            return (Dictionary<Thread, StackTrace>)value;
        }
    }
}
