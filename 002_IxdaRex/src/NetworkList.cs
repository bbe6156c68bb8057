/*
 * Returns the runtime type handle of MetaSettingOptionAttribute, fixed when the code is compiled.
 */
using System;
using MetaUI;

namespace IxdaRex
{
    internal sealed class NetworkList
    {
        internal static RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(MetaSettingOptionAttribute).TypeHandle;
        }
    }
}
