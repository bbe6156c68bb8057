/*
 * Holds one static IClientTransport from the Remoting namespace, shared process-wide.
 */
using Remoting;
namespace IxdaRex
{
    internal sealed class Builder
    {
        internal static IClientTransport managerMap;
    }
}
