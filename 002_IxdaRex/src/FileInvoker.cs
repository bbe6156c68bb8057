/*
 * Clears the referenced nullable MemberInclusion so it holds no value.
 */
using MetaUI;

namespace IxdaRex
{
	sealed class FileInvoker
	{
		static internal void ReplaceRegistry (ref MemberInclusion? inclusion)
		{
			inclusion = null;
		}
	}
}
