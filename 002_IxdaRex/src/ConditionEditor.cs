/*
 * Returns the runtime type handle of SettingAttribute from Seldevel.Settings.
 */
using System;
using Seldevel.Settings;

namespace IxdaRex
{
    sealed class ConditionEditor
    {
        static internal RuntimeTypeHandle ReplaceRegistry ()
        {
            return typeof (SettingAttribute).TypeHandle;
        }
    }
}
