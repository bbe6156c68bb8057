/*
 * Static slot for one MenuService; null until assigned.
 */
namespace IxdaRex
{
	internal sealed class VectorCollection
	{
		internal static MenuService managerMap;
	}
}
