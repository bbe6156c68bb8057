/*
 * Pairs a holder for one static NGraphics IImageCanvas with a two-valued internal enum.
 */
using NGraphics;
namespace IxdaRex
{
    internal sealed class ClientAttribute
    {
        internal static IImageCanvas managerMap;
    }
    internal enum ClientList
    {
        managerMap = 0,
        categoryInstance = 1
    }
}
