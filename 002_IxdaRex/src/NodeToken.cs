/*
 * Holds one static ImageInfo; FileMenuCommandAttr aliases AppKit.NSMenuItem here.
 */
using Seldevel.Utils;
using FileMenuCommandAttr = AppKit.NSMenuItem;
namespace IxdaRex
{
    internal sealed class NodeToken
    {
        internal static ImageInfo managerMap;
    }
}
