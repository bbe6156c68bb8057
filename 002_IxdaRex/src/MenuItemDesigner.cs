/*
 * Holds one shared NSMutableAttributedString in a static field, null until assigned.
 */
using Foundation;

namespace IxdaRex
{
	internal sealed class MenuItemDesigner
	{
		internal static NSMutableAttributedString urlHeader;
	}
}
