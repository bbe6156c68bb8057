/*
 * Returns the value as ProgressInfo, or null for any other type.
 */
using Seldevel.Model;

namespace IxdaRex
{
	internal static class BitmapScope
	{
		internal static ProgressInfo IncreaseConfig(object value)
		{
			return value as ProgressInfo;
		}
	}
}
