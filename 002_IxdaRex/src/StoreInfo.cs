/*
 * Holds one shared CancellationTokenSource, null until some code creates it.
 */
using System.Threading;

namespace IxdaRex
{
    internal sealed class StoreInfo
    {
		internal static CancellationTokenSource addressHandle;
    }
}
