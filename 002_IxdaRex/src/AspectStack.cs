/*
 * Allocates a zero-filled ushort array of count elements; a negative count throws.
 */
namespace IxdaRex
{
    sealed class AspectStack
    {
        static internal ushort[] ReplaceRegistry (int count)
        {
            return new ushort[count];
        }
    }
}
