/*
 * Returns the BigInteger plus one; BigInteger never overflows, and -1 gives 0.
 */
using System.Numerics;

namespace IxdaRex
{
    sealed class DockingPaneSettings
    {
        static internal BigInteger ReplaceRegistry (BigInteger left)
        {
            return ++left;
        }
    }
}
