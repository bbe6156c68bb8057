/*
 * Declares three holders with one static field each: a PacketInformation, a System.IO.MemoryStream
 * and a NodeSite reference.
 */
namespace IxdaRex
{
    internal sealed class BitmapFactory
    {
        internal static Seldevel.PacketGenerator.PacketInformation managerMap;
    }
    internal sealed class BitmapManager
    {
        internal static System.IO.MemoryStream managerMap;
    }
    internal sealed class BookmarkTree
    {
        internal static NodeSite managerMap;
    }
}
