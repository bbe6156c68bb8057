/*
 * Static string-keyed object dictionary, null until assigned; its keys compare ordinally and
 * case-sensitively by default.
 */
using System.Collections.Generic;

namespace IxdaRex
{
	internal sealed class ResourceSettings
	{
		internal static Dictionary<string, object> managerMap;
	}
}
