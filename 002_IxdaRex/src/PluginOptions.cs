/*
 * Returns the runtime type handle of CommandLineOptions, fixed when the code is compiled.
 */
using System;
using IxdaRex.Mac;

namespace IxdaRex
{
    internal sealed class PluginOptions
    {
        internal static RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(CommandLineOptions).TypeHandle;
        }
    }
}
