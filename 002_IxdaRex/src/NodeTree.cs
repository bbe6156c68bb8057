/*
 * Keeps one static Foundation NSUrl reference, shared process-wide.
 */
using Seldevel.Controller;
using Seldevel.Utils;
namespace IxdaRex
{
    internal sealed class NodeTree
    {
        internal static Foundation.NSUrl managerMap;
    }
}
