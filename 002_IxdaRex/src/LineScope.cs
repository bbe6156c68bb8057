/*
 * Casts an object to StreamSettings; other types throw InvalidCastException.
 */
namespace IxdaRex
{
	sealed class LineScope
	{
		static internal StreamSettings ReplaceRegistry (object o)
		{
			return (StreamSettings)o;
		}
	}
}
