/*
 * DynamicDnsSettings holds two dynamic DNS options, an integer update mode and a refresh interval
 * in minutes, declared through Setting attributes on auto-properties.
 */
using Seldevel.Common;
using IxdaRex;

namespace Seldevel.Settings.Server
{
    public class DynamicDnsSettings : SettingsBase
    {
        public DynamicDnsSettings()
            : base()
        {
        }
        [Setting("1", ProductOS.NotSpecified, true)]
        public int UpdateMode
        {
            get; set;
        }
        [Setting("5", ProductOS.NotSpecified, true)]
        public double RefreshIntervalMinutes
        {
            get; set;
        }
    }
}
