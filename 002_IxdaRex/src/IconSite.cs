/*
 * Allocates a jagged byte array whose inner arrays all start as null.
 */
namespace IxdaRex
{
    internal sealed class IconSite
    {
        internal static byte[][] IncreaseConfig(int length)
        {
            return new byte[length][];
        }
    }
}
