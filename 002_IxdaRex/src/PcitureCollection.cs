/*
 * Allocates a BaseConfiguration array of the given length; every slot starts null.
 */
using Seldevel.Settings;

namespace IxdaRex
{
    internal sealed class PcitureCollection
    {
        internal static BaseConfiguration[] IncreaseConfig(int length)
        {
            return new BaseConfiguration[length];
        }
    }
}
