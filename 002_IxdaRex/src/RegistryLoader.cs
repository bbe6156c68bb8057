/*
 * Static slot for one AppKit NSMenuItem; null until assigned.
 */
namespace IxdaRex
{
	internal sealed class RegistryLoader
	{
		internal static AppKit.NSMenuItem managerMap;
	}
}
