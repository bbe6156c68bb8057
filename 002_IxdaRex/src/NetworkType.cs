/*
 * Casts an object to IconProvider; other types throw InvalidCastException.
 */
namespace IxdaRex
{
	sealed class NetworkType
	{
        static internal IconProvider ReplaceRegistry (object o)
        {
            return (IconProvider)o;
		}
	}
}
