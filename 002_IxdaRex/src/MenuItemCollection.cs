/*
 * Converts a decimal to double, which can lose precision beyond about 15 digits.
 */
using Mono.Unix.Native;

namespace IxdaRex
{
    internal sealed class MenuItemCollection
    {
        internal static double IncreaseConfig(decimal value)
        {
            return (double)value;
        }
    }
}
