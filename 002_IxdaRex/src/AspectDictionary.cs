/*
 * Casts an object to SymbolSerializer; other types throw InvalidCastException.
 */
namespace IxdaRex
{
    sealed class AspectDictionary
    {
        static internal SymbolSerializer ReplaceRegistry (object o)
        {
            return (SymbolSerializer)o;
        }
    }
}
