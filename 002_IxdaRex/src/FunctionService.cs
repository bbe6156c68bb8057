/*
 * Holds one static PacketGenInfo reference shared by all code in the process.
 */
using Seldevel.Utils;
namespace IxdaRex
{
    internal sealed class FunctionService
    {
        internal static Seldevel.PacketGenerator.PacketGenInfo managerMap;
    }
}
