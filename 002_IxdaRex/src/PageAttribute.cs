/*
 * Static slot for one Squad instance; null until assigned.
 */
using Seldevel.Persistence;

namespace IxdaRex
{
	internal sealed class PageAttribute
	{
		internal static Squad managerMap;
	}
}
