/*
 * Casts an object to an Action taking LicenseStatusMode; null passes through, and mismatches
 * throw.
 */
using System;
using Seldevel.Licensing;

namespace IxdaRex
{
    internal static class AssistantTree
    {
        internal static Action<LicenseStatusMode> IncreaseConfig(object value)
        {
            return (Action<LicenseStatusMode>)value;
        }
    }
}
