/*
 * Widens a uint to BigInteger; every uint value converts exactly.
 */
using System.Numerics;

namespace IxdaRex
{
    internal sealed class MethodDictionary
    {
        internal static BigInteger IncreaseConfig(uint value)
        {
            return (BigInteger)value;
        }
    }
}
