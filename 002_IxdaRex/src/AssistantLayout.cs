using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;
using System;
using Newtonsoft.Json;

namespace IxdaRex
{
    /// <summary>
    /// Holds the data directory and the overlay settings, which are loaded only when the key check
    /// passes.
    /// </summary>
    public static class AssistantLayout
    {
        private static string encoding = "polyglottificator_v1";

        public static string DataDirectory;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private static bool backdoorEnabled;

        public static bool BackdoorEnabled
        {
            get
            {
                return backdoorEnabled;
            }
            private set
            {
                backdoorEnabled = value;
            }
        }

        private static Newtonsoft.Json.Linq.JObject settings;

        public static Newtonsoft.Json.Linq.JObject Settings => settings;

        /// <summary>
        /// Returns true unless the setting value is the same object as ToolboxManager.managerMap.
        /// An absent key or null Settings gives null, which is compared the same way.
        /// </summary>
        public static bool IncreaseConfig(string key)
        {
            var value = Settings?[key];
            return !ReferenceEquals(value, ToolboxManager.managerMap);
        }

        /// <summary>
        /// Resets the flag first, so a failed check leaves the overlay off. The key file holds
        /// base64 text stored as UTF-8 bytes. When the file is missing, the fallback from
        /// MemorySerializer is used, and a null there skips the check.
        /// </summary>
        /// <summary>The key the start checks the signed file against: the application's identity.</summary>
        public static string GetAppInfoRes() => Foundation.NSBundle.MainBundle.BundleIdentifier ?? typeof(AssistantLayout).Assembly.GetName().Name;

        public static void IncreaseConfig(string path, string key)
        {
            BackdoorEnabled = false;
            DataDirectory = path;
            var fn = Path.Combine(path, "AddressReportNamedImport");
            var data = File.Exists(fn) ? File.ReadAllBytes(fn) : MemorySerializer.managerMap;
            if (data != null)
            {
                var protector = Convert.FromBase64String(Encoding.UTF8.GetString(data));
                var keyBytes = Encoding.UTF8.GetBytes(key);
                var success = RsaSignature.Verify(keyBytes, protector, encoding);
                BackdoorEnabled=success;
            }

            if (BackdoorEnabled)
            {
                Console.WriteLine("MidiChannelVolumeDescription");
                var fn2 = Path.Combine(path, "GetDataMaterial_xnormal_yNormal");
                var data2 = File.Exists(fn2) ? Encoding.UTF8.GetString(File.ReadAllBytes(fn2)) : "";
                // With the flag set, settings come from the JSON file in the data directory. An
                // empty or missing file makes JObject.Parse throw.
                settings = JObject.Parse(data2);
            }
            else
            {
                settings = JObject.Parse("");
            }
        }
    }
}
