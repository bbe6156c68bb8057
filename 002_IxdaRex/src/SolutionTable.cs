/*
 * Shared encoding helpers for the trace file: day-count times from a fixed epoch, strings with an
 * Int32 length prefix, and latencies packed into shorts whose negative range is reserved for
 * codes.
 */
using System;
using System.IO;
using System.Text;


namespace IxdaRex {
    public static class SolutionTable {
        public static readonly DateTime managerMap = new DateTime(1899, 12, 30);

        public static DateTime IncreaseConfig(double days, int offsetMinutes) {
            // offsetMinutes is subtracted. For example, days 1.5 with offset 60 gives 11:00 on the
            // day after the epoch.
            return SolutionTable.managerMap.AddDays(days).AddMinutes(-offsetMinutes);
        }

        public static double IncreaseConfig(DateTime time) {
            // ToLocalTime treats an Unspecified DateTime as UTC and leaves a Local one unchanged.
            return time.ToLocalTime().Subtract(SolutionTable.managerMap).TotalDays;
        }

        public static string IncreaseConfig(BinaryReader reader) {
            int count = reader.ReadInt32();
            if (count > 0) return Encoding.UTF8.GetString(reader.ReadBytes(count));
            return string.Empty;
        }

        public static void IncreaseConfig(BinaryWriter writer, string value) {
            // The prefix is the UTF-8 byte count, not the character count.
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            writer.Write(bytes.Length);
            writer.Write(bytes);
        }

        public static short IncreaseConfig(float v) {
            if (v == GroupLoader.bxx) return SolutionTable.PackageContext.managerMap;
            if (v == GroupLoader.timerPosition) return SolutionTable.PackageContext.categoryInstance;
            if (v == GroupLoader.categoryInstance) return SolutionTable.PackageContext.captionHandle;
            if (v == GroupLoader.captionHandle) return SolutionTable.PackageContext.timerPosition;

            // Sentinels are matched first by exact equality. After that, values below -4194304
            // throw, other negatives clamp to 0, and the rest round half to even, so 2.5 becomes 2
            // and 3.5 becomes 4.
            if (v < -4194304f)
                throw new ApplicationException(BuilderResolver.IncreaseConfig(100977) + v + BuilderResolver.IncreaseConfig(101024));

            if (v < 0) return 0;

            return (short)Math.Round(v);
        }

        public static float RebuildControl(short b) {
            // Dirty hack to decode byte-minimal representation into short-precision Latency
            if (b >= 0) return Convert.ToSingle(b);

            // In the default unchecked context the sum wraps. For example, -32764 (captionHandle)
            // becomes 4 and reaches the default case, while -32767 becomes 1.
            b += short.MinValue;

            switch (b) {
            default:
                return GroupLoader.childTimer;
            case 0:
            case 1:
                return GroupLoader.bxx;
            case 2:
                return GroupLoader.categoryInstance;
            case 3:
                return GroupLoader.captionHandle;
            }
        }

        /// <summary>
        /// These codes sit at the bottom of the short range, which no encoded latency reaches
        /// because negatives are clamped to 0.
        /// </summary>
        public sealed class PackageContext {
            public PackageContext() {
            }
            
            public static readonly short managerMap = short.MinValue;
            public static readonly short categoryInstance = short.MinValue + 2;
            public static readonly short timerPosition = short.MinValue + 3;
            public static readonly short captionHandle = short.MinValue + 4;
            public static readonly short childTimer = short.MinValue + 5;
        }
    }
}
