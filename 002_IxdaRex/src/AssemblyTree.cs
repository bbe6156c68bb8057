/*
 * Keeps a single static IScreenResponse reference visible to the whole assembly.
 */
using ScreenService;
namespace IxdaRex
{
    internal sealed class AssemblyTree
    {
        internal static IScreenResponse managerMap;
    }
}
