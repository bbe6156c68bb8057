/*
 * Static slot for one MetaUI TraitTree; null until assigned.
 */
namespace IxdaRex
{
	internal sealed class PageTree
	{
		internal static MetaUI.TraitTree managerMap;
	}
}
