/*
 * A Stopwatch subclass whose static IncreaseConfig converts the current raw timestamp into
 * 100-nanosecond units (timestamp / Frequency × 10^7).
 */
using System.Diagnostics;

#pragma warning disable 162

namespace IxdaRex
{
	public sealed class PluginProvider : Stopwatch
	{
		public PluginProvider ()
		{
		}

		public static long IncreaseConfig ()
		{
			return (long)((double)System.Diagnostics.Stopwatch.GetTimestamp () / (double)System.Diagnostics.Stopwatch.Frequency * 1e+07);
		}
	}

}
