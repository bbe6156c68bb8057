/*
 * Returns the runtime type handle of SelectionResolver, fixed when the code is compiled.
 */
using System;

namespace IxdaRex
{
    internal sealed class MenuProvider
    {
        internal static RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(SelectionResolver).TypeHandle;
        }
    }
}
