/*
 * Static slot for one FunctionHelper; null until assigned.
 */
using Mustache;
using LiteHtmlSharp;

namespace IxdaRex
{
	internal sealed class StoreEditor
	{
		internal static FunctionHelper managerMap;
	}
}
