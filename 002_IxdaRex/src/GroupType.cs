/*
 * Returns the runtime type handle of MetaSettingSerializeAttribute, with no lookup by name.
 */
using System;
using MetaUI;

namespace IxdaRex
{
    internal sealed class GroupType
    {
        internal static RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(MetaSettingSerializeAttribute).TypeHandle;
        }
    }
}
