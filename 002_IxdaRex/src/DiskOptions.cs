/*
 * Allocates a zero-filled int array of count elements; a negative count throws.
 */
namespace IxdaRex
{
    sealed class DiskOptions
    {
        static internal int[] ReplaceRegistry (int count)
        {
            return new int [count];
        }
    }
}
