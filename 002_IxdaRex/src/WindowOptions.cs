/*
 * Static slot for one MetaUI MetaSettings; null until assigned.
 */
using MetaUI;

namespace IxdaRex
{
	internal sealed class WindowOptions
	{
		internal static MetaSettings managerMap;
	}
}
