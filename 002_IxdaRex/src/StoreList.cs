/*
 * Static slot for one Mono UnixSignal; null until assigned.
 */
namespace IxdaRex
{
	internal sealed class StoreList
	{
		internal static Mono.Unix.UnixSignal managerMap;
	}
}
