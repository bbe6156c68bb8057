/*
 * Returns the runtime type handle of System.Threading.Thread, fixed when the code is compiled.
 */
using System;
using System.Threading;

namespace IxdaRex
{
    internal sealed class ProjectType
    {
        internal static RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(Thread).TypeHandle;
        }
    }
}
