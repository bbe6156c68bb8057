/*
 * Returns the runtime type handle of System.Exception, fixed when the code is compiled.
 */
using System;

namespace IxdaRex
{
    internal sealed class SelectionQueue
    {
        internal static RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(Exception).TypeHandle;
        }
    }
}
