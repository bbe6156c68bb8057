/*
 * Allocates a PacketInformation array of the given length; a negative length throws
 * OverflowException.
 */
using Seldevel.PacketGenerator;

namespace IxdaRex
{
    internal sealed class GroupOptions
    {
        internal static PacketInformation[] IncreaseConfig(int length)
        {
            return new PacketInformation[length];
        }
    }
}
