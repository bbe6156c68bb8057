/*
 * Returns the value as OperationCanceledException or a subclass of it, otherwise null.
 */
using System;

namespace IxdaRex
{
    internal static class AssistantSite
    {
        internal static OperationCanceledException IncreaseConfig(object value)
        {
            return value as OperationCanceledException;
        }
    }
}
