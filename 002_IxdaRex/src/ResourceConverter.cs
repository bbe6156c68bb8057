/*
 * Static slot for one IconTable instance; null until assigned.
 */
namespace IxdaRex
{
	internal sealed class ResourceConverter
	{
		internal static IconTable managerMap;
	}
}
