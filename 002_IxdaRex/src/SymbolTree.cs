/*
 * Holds one shared JObject in a static field, null until assigned.
 */
using Newtonsoft.Json.Linq;

namespace IxdaRex
{
	internal sealed class SymbolTree
	{
		internal static JObject urlHeader;
	}
}
