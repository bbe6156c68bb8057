/*
 * Holds one shared MetaSettings reference, null until some code assigns it.
 */
using MetaUI;

namespace IxdaRex
{
    internal sealed class PathStream
    {
		internal static MetaSettings addressHandle;
    }
}
