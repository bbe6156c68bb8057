/*
 * Returns whether two NSUrl values are equal using the == operator.
 */
using Foundation;

namespace IxdaRex
{
    internal sealed class PcitureManager
    {
        internal static bool IncreaseConfig(NSUrl left, NSUrl right)
        {
            return left == right;
        }
    }
}
