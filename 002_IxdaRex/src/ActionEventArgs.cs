/*
 * Returns the sum of two native-sized integers, with no range check.
 */
using System;

namespace IxdaRex
{
    internal sealed class ActionEventArgs
    {
        internal static nint IncreaseConfig(nint left, nint right)
        {
            return left + right;
        }
    }
}
