/*
 * Returns the runtime type handle of IconInvoker, fixed when the code is compiled, with no lookup
 * by name.
 */
using System;
using AngleSharp;
using Seldevel.Controller;

namespace IxdaRex
{
    internal sealed class RegistryManager
    {
        internal static RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(IconInvoker).TypeHandle;
        }
    }
}
