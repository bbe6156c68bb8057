/*
 * Holds one shared ISquad reference, null until some code assigns it.
 */
using Seldevel.Persistence;

namespace IxdaRex
{
    internal sealed class PathAttribute
    {
        internal static ISquad addressHandle;
    }
}
