/*
 * Casts an object to the non-generic IEnumerable; null stays null and a mismatched type throws.
 */
using System.Collections;

namespace IxdaRex
{
	internal sealed class BuilderStack
	{
		internal static IEnumerable OrderAssistant(object value)
		{
			return (IEnumerable)value;
		}
	}
}
