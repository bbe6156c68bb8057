/*
 * Holds one static AddinConverter reference, shared by every caller in the process.
 */
using Seldevel.Utils;
namespace IxdaRex
{
    internal sealed class NodeService
    {
        internal static AddinConverter managerMap;
    }
}
