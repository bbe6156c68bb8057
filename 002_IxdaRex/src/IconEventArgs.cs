/*
 * Adds two BigInteger values, which grow as needed, so the sum never overflows.
 */
using System.Numerics;

namespace IxdaRex
{
    internal sealed class IconEventArgs
    {
        internal static BigInteger IncreaseConfig(BigInteger left, BigInteger right)
        {
            return left + right;
        }
    }
}
