/*
 * Holds one shared IComment reference, null until some code assigns it.
 */
using Seldevel.Model;

namespace IxdaRex
{
    internal sealed class PluginResolver
    {
        internal static IComment addressHandle;
    }
}
