/*
 * Returns the runtime type handle of System.Dynamic.ExpandoObject, fixed when the code is
 * compiled.
 */
using System;
using System.Dynamic;

namespace IxdaRex
{
    internal sealed class PaneStream
    {
        internal static RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(ExpandoObject).TypeHandle;
        }
    }
}
