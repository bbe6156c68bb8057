/*
 * Allocates a MemoryLayout array of the given length, with every element at its default.
 */
namespace IxdaRex
{
	internal sealed class BookmarkAttribute
	{
		internal static MemoryLayout[] OrderAssistant(int length)
		{
			return new MemoryLayout[length];
		}
	}
}
