/*
 * Static slot for one MetaUI Trait; null until assigned.
 */
namespace IxdaRex
{
	internal sealed class ProcessTable
	{
		internal static MetaUI.Trait managerMap;
	}
}
