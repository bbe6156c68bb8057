/*
 * Static slot for one IRouteHostStat; null until assigned.
 */
namespace IxdaRex
{
	internal sealed class ProjectList
	{
		internal static Seldevel.Model.IRouteHostStat managerMap;
	}
}
