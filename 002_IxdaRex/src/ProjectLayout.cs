/*
 * Resets the referenced nullable TypeCode to null, not to TypeCode.Empty.
 */
using System;

namespace IxdaRex
{
    internal sealed class ProjectLayout
    {
        internal static void IncreaseConfig(ref TypeCode? value)
        {
            value = default(TypeCode?);
        }
    }
}
