/*
 * Casts an object to IPAddress; null passes through, other types throw.
 */
namespace IxdaRex
{
	internal static class BookmarkCollection
	{
		internal static global::System.Net.IPAddress IncreaseConfig(object value)
		{
			return (global::System.Net.IPAddress)value;
		}
	}
}
