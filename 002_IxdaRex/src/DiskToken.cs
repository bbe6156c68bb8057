/*
 * Allocates an object array of count elements, each null at first.
 */
namespace IxdaRex
{
    sealed class DiskToken
    {
        static internal object[] ReplaceRegistry (int count)
        {
            return new object [count];
        }
    }
}
