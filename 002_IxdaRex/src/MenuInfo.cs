/*
 * Allocates a zero-filled byte array of count elements; a negative count throws.
 */
namespace IxdaRex
{
    sealed class MenuInfo
    {
        static internal byte[] ReplaceRegistry (int count)
        {
            return new byte [count];
        }
    }
}
