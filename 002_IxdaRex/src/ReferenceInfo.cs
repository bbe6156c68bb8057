/*
 * Static slot for a DatabaseSerializer over FunctionLayout; null until assigned.
 */
using System.Collections.Concurrent;

namespace IxdaRex
{
	internal sealed class ReferenceInfo
	{
		internal static DatabaseSerializer<FunctionLayout> managerMap;
	}
}
