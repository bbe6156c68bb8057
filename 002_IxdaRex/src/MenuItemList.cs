/*
 * Allocates a uint array of the given length, with every element zero.
 */
namespace IxdaRex
{
    internal sealed class MenuItemList
    {
        internal static uint[] IncreaseConfig(int length)
        {
            return new uint[length];
        }
    }
}
