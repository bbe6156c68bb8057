/*
 * Static slot for one IComment reference; null until assigned.
 */
using Seldevel.Persistence;
using Seldevel.Controller;
using Seldevel.Settings;

namespace IxdaRex
{
	internal sealed class PackageScope
	{
		internal static Seldevel.Model.IComment managerMap;
	}
}
