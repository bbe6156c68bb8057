/*
 * Returns the runtime type handle of float, the System.Single type, fixed when the code is
 * compiled.
 */
using System;
using Seldevel.Controller;
using MetaUI;
using Seldevel.Model;

namespace IxdaRex
{
    internal sealed class PackageLayout
    {
        internal static RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(float).TypeHandle;
        }
    }
}
