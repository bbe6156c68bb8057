/*
 * Static slot for one Foundation NSNotification; null until assigned.
 */
namespace IxdaRex
{
	internal sealed class PartitionQueue
	{
		internal static Foundation.NSNotification managerMap;
	}
}
