/*
 * Holds one shared System.Threading Semaphore, null until some code creates it.
 */
using System.Threading;

namespace IxdaRex
{
    internal sealed class ResourceStack
    {
        internal static Semaphore addressHandle;
    }
}
