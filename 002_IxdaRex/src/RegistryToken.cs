/*
 * Returns the runtime type handle of ActionInfo, fixed when the code is compiled, with no lookup
 * by name.
 */
using System;
using Seldevel.Common;
using ScreenResources;

namespace IxdaRex
{
    internal sealed class RegistryToken
    {
        internal static RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(ActionInfo).TypeHandle;
        }
    }
}
