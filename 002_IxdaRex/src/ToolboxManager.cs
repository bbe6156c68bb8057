/*
 * Static slot for one Newtonsoft JToken; null until assigned.
 */
namespace IxdaRex
{
	internal sealed class ToolboxManager
	{
		internal static Newtonsoft.Json.Linq.JToken managerMap;
	}
}
