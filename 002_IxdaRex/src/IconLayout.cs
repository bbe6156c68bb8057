/*
 * Holds a single static SolutionList reference visible to the whole assembly.
 */
using IxdaRex.Mac;
namespace IxdaRex
{
    internal sealed class IconLayout
    {
        internal static SolutionList managerMap;
    }
}
