/*
 * Casts an object to BitmapContext; mismatched types throw InvalidCastException.
 */
namespace IxdaRex
{
    sealed class ActivityInvoker
    {
        static internal BitmapContext ReplaceRegistry (object o)
        {
            return (BitmapContext)o;
        }
    }
}
