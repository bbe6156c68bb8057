/*
 * Returns the runtime type handle of System.Net.IPAddress, fixed at compile time.
 */
using System;
using System.Net;

namespace IxdaRex
{
    internal sealed class LineDictionary
    {
        internal static RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(IPAddress).TypeHandle;
        }
    }
}
