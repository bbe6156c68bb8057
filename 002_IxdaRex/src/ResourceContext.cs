/*
 * Holds one shared reflection MethodBase, null until some code assigns it.
 */
using System.Reflection;

namespace IxdaRex
{
    internal sealed class ResourceContext
    {
		internal static MethodBase addressHandle;
    }
}
