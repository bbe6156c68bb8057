/*
 * Allocates a zero-filled byte array; a negative length throws OverflowException.
 */
namespace IxdaRex
{
    internal sealed class IconFactory
    {
        internal static byte[] IncreaseConfig(int length)
        {
            return new byte[length];
        }
    }
}
