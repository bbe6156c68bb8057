/*
 * Returns the value as TraceWindowDetails, or null for other types.
 */
using Seldevel.ViewModel;

namespace IxdaRex
{
	internal static class BookmarkHelper
	{
		internal static TraceWindowDetails IncreaseConfig(object value)
		{
			return value as TraceWindowDetails;
		}
	}
}
