/*
 * Server settings for ad hoc sessions: whether new sessions start in that mode, whether ad hocs
 * persist over time, and a minutes threshold held as a double.
 */
using Seldevel.Common;
using Seldevel.Settings;

namespace Seldevel.Settings.Server
{
	public class AdHocSettings : SettingsBase
	{
		public AdHocSettings() {
		}

	    [Setting("true", ProductOS.NotSpecified, true)]
        public bool StartNewSessionsAdHocMode { get; set; }

        [Setting("true", ProductOS.NotSpecified, true)]
        public bool PersistAdHocsOverTime { get; set; }

        [Setting("5", ProductOS.NotSpecified, true)]
        public double PersistTimeThresholdMinutes { get; set; }
    }
}
