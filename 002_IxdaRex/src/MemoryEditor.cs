/*
 * Resets the referenced segment to its default, with no backing array, offset 0 and count 0.
 */
using System;

namespace IxdaRex
{
	sealed class MemoryEditor
	{
		static internal void ReplaceRegistry(ref ArraySegment<WindowInfo> info)
		{
			info = new ArraySegment<WindowInfo>();
		}
	}
}
