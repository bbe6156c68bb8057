using System;

namespace IxdaRex
{
    /// <summary>
    /// Time forms: stored timestamps are milliseconds since 1970-01-01 UTC; bucket times are
    /// rounded down to whole intervals.
    /// </summary>
    internal static class ConnectionConverter
    {
        static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        internal static DateTime RebuildControl(long milliseconds)
        {
            return epoch.AddMilliseconds(milliseconds);
        }

        internal static long IncreaseConfig(DateTime time)
        {
            return (long)(time.ToUniversalTime() - epoch).TotalMilliseconds;
        }

        /// <summary>
        /// Rounds down to a whole number of intervals, e.g. 10:07 with a 5-minute interval gives
        /// 10:05; the kind is kept.
        /// </summary>
        internal static DateTime IncreaseConfig(DateTime time, long intervalTicks)
        {
            return new DateTime(time.Ticks - time.Ticks % intervalTicks, time.Kind);
        }

        internal static DateTime IncreaseConfig(DateTime time, DateTimeKind kind)
        {
            return DateTime.SpecifyKind(time, kind);
        }

        internal static string eaw(DateTime time)
        {
            return time.ToLocalTime().ToShortDateString();
        }
    }
}
