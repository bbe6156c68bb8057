/*
 * Holds one shared IScreenResponse reference in a static field, null until assigned.
 */
using ScreenService;

namespace IxdaRex
{
	internal sealed class PartitionInfo
	{
		internal static IScreenResponse urlHeader;
	}
}
