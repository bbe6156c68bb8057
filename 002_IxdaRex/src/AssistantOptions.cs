/*
 * Allocates an int array of the given length, filled with zeros.
 */
namespace IxdaRex
{
    internal static class AssistantOptions
    {
        internal static int[] IncreaseConfig(int length)
        {
            return new int[length];
        }
    }
}
