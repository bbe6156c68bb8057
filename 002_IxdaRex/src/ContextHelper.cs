/*
 * Holds the save-time metadata block of the trace file and moves it to and from a stream as JSON.
 * Newtonsoft serializes each property under its JsonProperty key, and SolutionTable frames the
 * text as an Int32 byte count followed by UTF-8 bytes. Reading reverses both steps. Because the
 * block is one JSON object, fields are matched by key rather than by position.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace IxdaRex {
    public sealed class ContextHelper {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private decimal version;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private PcitureResolver platform;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string os;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string build;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string originalTarget;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string targetIP;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string targetName;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string timeZone;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private int timeOffset;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private double timeOfSave;

        public ContextHelper() {
        }

        [JsonProperty("version")]
        public decimal Version {
            get { return version; }
            set { version = value; }
        }

        [JsonProperty("platform")]
        public PcitureResolver Platform {
            get { return platform; }
            set { platform = value; }
        }

        [JsonProperty("os")]
        public string OS {
            get { return os; }
            set { os = value; }
        }

        [JsonProperty("build")]
        public string Build {
            get { return build; }
            set { build = value; }
        }

        [JsonProperty("original_target")]
        public string OriginalTarget {
            get { return originalTarget; }
            set { originalTarget = value; }
        }

        [JsonProperty("target_ip")]
        public string TargetIP {
            get { return targetIP; }
            set { targetIP = value; }
        }

        [JsonProperty("target_name")]
        public string TargetName {
            get { return targetName; }
            set { targetName = value; }
        }

        [JsonProperty("time_zone")]
        public string TimeZone {
            get { return timeZone; }
            set { timeZone = value; }
        }

        /// <summary>
        /// Minutes from UTC at save time, including daylight saving. For example, BuildContext
        /// stores 330 for UTC+5:30.
        /// </summary>
        [JsonProperty("time_offset")]
        public int TimeOffset {
            get { return timeOffset; }
            set { timeOffset = value; }
        }

        /// <summary>
        /// Days since the SolutionTable.managerMap epoch in local time, with the fraction as time
        /// of day. For example, noon one day after the epoch is 1.5.
        /// </summary>
        [JsonProperty("time_of_save")]
        public double TimeOfSave {
            get { return timeOfSave; }
            set { timeOfSave = value; }
        }

        /// <summary>
        /// Matches the Version value that BuildContext assigns when saving.
        /// </summary>
        public const decimal managerMap = 1.00m;

        /// <summary>
        /// A length prefix of zero or less yields an empty string. JsonConvert returns null for
        /// empty input, so callers can receive null instead of an instance.
        /// </summary>
        public static ContextHelper IncreaseConfig(BinaryReader reader) {
            string contextString = SolutionTable.IncreaseConfig(reader);
            ContextHelper b = Newtonsoft.Json.JsonConvert.DeserializeObject<ContextHelper>(contextString);
            return b;
        }

        /// <summary>
        /// Every public property is written under its JsonProperty key. A null string is written as
        /// JSON null rather than skipped.
        /// </summary>
        public void IncreaseConfig(BinaryWriter writer) {
            string contextString = Newtonsoft.Json.JsonConvert.SerializeObject(this);
            SolutionTable.IncreaseConfig(writer, contextString);
        }
    }
}
