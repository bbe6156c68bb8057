/*
 * Returns the runtime type handle of MenuItemStack, fixed when the code is compiled.
 */
using System;

namespace IxdaRex
{
    internal sealed class ServerFactory
    {
        internal static RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(MenuItemStack).TypeHandle;
        }
    }
}
