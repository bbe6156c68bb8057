/*
 * Widens a byte to nuint; every value from 0 to 255 converts exactly.
 */
using System;

namespace IxdaRex
{
    internal sealed class PaneScope
    {
        internal static nuint IncreaseConfig(byte value)
        {
            return (nuint)value;
        }
    }
}
