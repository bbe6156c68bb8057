/*
 * Resets the referenced CFStreamClientContext to default, with every field zeroed.
 */
using CoreFoundation;

namespace IxdaRex
{
	internal static class AssemblySet
	{
		internal static void IncreaseConfig(ref CFStreamClientContext value)
		{
			value = default(CFStreamClientContext);
		}
	}
}
