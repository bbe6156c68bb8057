/*
 * Converts a decimal to double, rounding digits beyond double precision.
 */
namespace IxdaRex
{
    sealed class ImageDesigner
    {
        static internal double ReplaceRegistry (decimal value)
        {
            return (double)value;
        }
    }
}
