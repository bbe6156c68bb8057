/*
 * Returns the runtime type handle of the static System.Linq.Enumerable class.
 */
using System;
using System.Linq;

namespace IxdaRex
{
    internal sealed class ReferenceDictionary
    {
        internal static RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(Enumerable).TypeHandle;
        }
    }
}
