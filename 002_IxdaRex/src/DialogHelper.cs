/*
 * Clears the referenced nullable float so it holds no value.
 */
namespace IxdaRex
{
    sealed class DialogHelper
    {
        static internal void ReplaceRegistry (ref float? a)
        {
            a = null;
        }
    }
}
