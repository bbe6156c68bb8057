/*
 * Allocates a short array of the given length, with every element zero.
 */
namespace IxdaRex
{
    internal sealed class ProjectTable
    {
        internal static short[] IncreaseConfig(int length)
        {
            return new short[length];
        }
    }
}
