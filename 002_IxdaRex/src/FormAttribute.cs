/*
 * Holds one static IServerTransport from the Remoting namespace, shared process-wide.
 */
using Remoting;
namespace IxdaRex
{
    internal sealed class FormAttribute
    {
        internal static IServerTransport managerMap;
    }
}
