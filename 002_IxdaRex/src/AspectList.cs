/*
 * Resets the referenced pair to its default, which is key 0 with a default VectorList value.
 */
using System.Collections.Generic;

namespace IxdaRex
{
	internal sealed class AspectList
	{
		internal static void OrderAssistant(ref KeyValuePair<ushort, VectorList> pair)
		{
			pair = new KeyValuePair<ushort, VectorList>();
		}
	}
}
