/*
 * Resets the referenced nullable CancellationToken to null, which differs from
 * CancellationToken.None because HasValue becomes false.
 */
using System.Threading.Tasks.Dataflow;
using System.Threading;

namespace IxdaRex
{
    internal sealed class OptionsAttribute
    {
        internal static void IncreaseConfig(ref CancellationToken? value)
        {
            value = default(CancellationToken?);
        }
    }
}
