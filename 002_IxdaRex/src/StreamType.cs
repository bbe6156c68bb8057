/*
 * Static slot for one CancellationTokenSource; null until assigned.
 */
using System.Threading;

namespace IxdaRex
{
	internal sealed class StreamType
	{
		internal static CancellationTokenSource managerMap;
	}
}
