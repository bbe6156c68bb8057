/*
 * Converts a double to decimal; NaN, infinities and out-of-range magnitudes throw
 * OverflowException.
 */
namespace IxdaRex
{
    sealed class DriveHelper
    {
        static internal decimal ReplaceRegistry (double native)
        {
            return (decimal)native;
        }
    }
}
