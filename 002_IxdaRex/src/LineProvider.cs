/*
 * Holds one shared BookmarkStack in a static field, null until assigned.
 */
namespace IxdaRex
{
    internal sealed class LineProvider
    {
        internal static BookmarkStack addressHandle;
    }
}
