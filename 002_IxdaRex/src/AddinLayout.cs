/*
 * Clears the referenced nullable long so it holds no value afterwards.
 */
namespace IxdaRex
{
    sealed class AddinLayout
    {
        static internal void ReplaceRegistry (ref long? data)
        {
            data = default (long?);
        }
    }
}
