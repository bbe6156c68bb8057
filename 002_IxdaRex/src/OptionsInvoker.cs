/*
 * Casts an object to TextFileLayout; other types throw InvalidCastException.
 */
namespace IxdaRex
{
    sealed class OptionsInvoker
    {
        static internal TextFileLayout ReplaceRegistry (object o)
        {
            return (TextFileLayout)o;
        }
    }
}
