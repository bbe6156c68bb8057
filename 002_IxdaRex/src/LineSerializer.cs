/*
 * Casts an object to MemorySet; other types throw InvalidCastException.
 */
namespace IxdaRex
{
	sealed class LineSerializer
	{
        static internal MemorySet ReplaceRegistry (object o)
		{
            return (MemorySet)o;
		}
	}
}
