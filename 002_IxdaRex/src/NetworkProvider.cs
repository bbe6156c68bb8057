/*
 * Shared untyped object slot; readers must cast whatever was stored there.
 */
namespace IxdaRex
{
    internal sealed class NetworkProvider
    {
        internal static object addressHandle;
    }
}
