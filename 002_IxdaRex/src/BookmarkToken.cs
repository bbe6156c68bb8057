/*
 * Resets the referenced segment to its default: null array, offset 0 and count 0.
 */
using System;

namespace IxdaRex
{
	internal sealed class BookmarkToken
	{
		internal static void OrderAssistant(ref ArraySegment<StreamCollection> segment)
		{
			segment = new ArraySegment<StreamCollection>();
		}
	}
}
