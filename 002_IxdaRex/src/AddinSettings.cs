/*
 * Casts an object to ViewList<SymbolFactory>; other types throw InvalidCastException.
 */
namespace IxdaRex
{
	sealed class AddinSettings
	{
        static internal ViewList<SymbolFactory> ReplaceRegistry (object o)
        {
            return (ViewList<SymbolFactory>)o;
		}
	}
}
