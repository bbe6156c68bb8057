/*
 * Allocates an NSString array of the given length with all elements null.
 */
namespace IxdaRex
{
	internal static class BookmarkContext
	{
		internal static global::Foundation.NSString[] IncreaseConfig(int length)
		{
			return new global::Foundation.NSString[length];
		}
	}
}
