/*
 * Static slot for an object array; null until assigned.
 */
namespace IxdaRex
{
	internal sealed class ToolboxFactory
	{
		internal static object[] managerMap;
	}
}
