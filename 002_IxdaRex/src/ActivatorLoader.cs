/*
 * Widens a uint to BigInteger, and every uint value converts exactly.
 */
using System.Numerics;

namespace IxdaRex
{
    sealed class ActivatorLoader
    {
        static internal BigInteger ReplaceRegistry (uint value)
        {
            return value;
        }
    }
}
