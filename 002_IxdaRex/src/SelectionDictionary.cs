/*
 * Allocates a PacketGenInfo array of the given length; every slot starts null, and a negative
 * length throws OverflowException.
 */
using System.Numerics;
using Seldevel.PacketGenerator;

namespace IxdaRex
{
    internal sealed class SelectionDictionary
    {
        internal static PacketGenInfo[] IncreaseConfig(int length)
        {
            return new PacketGenInfo[length];
        }
    }
}
