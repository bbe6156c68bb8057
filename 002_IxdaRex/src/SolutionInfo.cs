/*
 * Holds one shared IRouteHostStats reference, null until some code assigns it.
 */
using Seldevel.Model;

namespace IxdaRex
{
    internal sealed class SolutionInfo
    {
        internal static IRouteHostStats addressHandle;
    }
}
