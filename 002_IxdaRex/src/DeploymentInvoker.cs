/*
 * Converts an nint to float; values beyond 2^24 may round, so 16777217 becomes 16777216.
 */
using System;

namespace IxdaRex
{
    sealed class DeploymentInvoker
    {
        static internal float ReplaceRegistry (nint native)
        {
            return (float)native;
        }
    }
}
