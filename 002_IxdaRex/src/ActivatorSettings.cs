/*
 * Resets the referenced ArraySegment of ActivityTree to default, an empty segment with no array.
 */
using System;

namespace IxdaRex
{
    internal static class ActivatorSettings
    {
        internal static void IncreaseConfig(ref ArraySegment<ActivityTree> value)
        {
            value = default(ArraySegment<ActivityTree>);
        }
    }
}
