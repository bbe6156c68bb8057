/*
 * Holds one shared System.Threading.Timer reference, null until some code assigns it.
 */
namespace IxdaRex
{
    internal sealed class MethodSerializer
    {
        internal static System.Threading.Timer addressHandle;
    }
}
