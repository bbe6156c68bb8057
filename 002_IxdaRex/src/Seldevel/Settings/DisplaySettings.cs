/*
 * Graph display options for one configuration, saved through SettingsBase. The two latency
 * thresholds are not stored here. They are read and written through the owning BaseConfiguration's
 * shared settings, so anything else using that SharedConfiguration sees the same values. CopyFrom
 * copies the settings, takes over the source's owning configuration and then raises Changed.
 */
using System;
using System.Collections.Generic;
using Seldevel.Common;
using Seldevel.Settings;

namespace Seldevel.Settings
{
    public class DisplaySettings : SettingsBase
    {
        public DisplaySettings( BaseConfiguration BaseSettings )
        {
            BaseConfiguration = BaseSettings;
            TargetNames = new List<string>();
        }

        public event DisplaySettingsChangedHandler Changed;

        [MetaUI.MetaSettingIgnore]
        public BaseConfiguration BaseConfiguration { get; set; }

        [Setting( true, ProductOS.NotSpecified, true )]
        public bool DrawLineToShowMinMaxRange { get; set; }

        [Setting( true, ProductOS.NotSpecified, true )]
        public bool ShowJitterGraphs { get; set; }

        [Setting( 30, ProductOS.NotSpecified, true )]
        public int JitterGraphHeight { get; set; }

        [Setting( 90, ProductOS.NotSpecified, true )]
        public int JitterHideHeight { get; set; }

        [Setting( 30, ProductOS.NotSpecified, true )]
        public int ScaleJitterMS { get; set; }

        [Setting( -2, ProductOS.NotSpecified, true )]
        public int ScaleSampleTimesMS { get; set; }

        [Setting( 135, ProductOS.NotSpecified, true )]
        public int TimeGraphHeight { get; set; }

        [Setting( true, ProductOS.NotSpecified, true )]
        public bool ShowLatencyLines { get; set; }

        [Setting( true, ProductOS.NotSpecified, true )]
        public bool ShowLatencyRanges { get; set; }

        [Setting( typeof( TimeSpan ), "0:00:10:00.0" )]
        public TimeSpan GraphPeriod { get; set; }

        [Setting( typeof( TimeSpan ), "0:00:01:00.0", CanCopy = false )]
        public TimeSpan FocusPeriod { get; set; }

        [Setting( true, ProductOS.NotSpecified, true )]
        public bool GraphPacketLoss { get; set; }

        [Setting( 30, ProductOS.NotSpecified, true )]
        public int LostPacketPc { get; set; }

        /// <summary>
        /// Passes through to BaseConfiguration.Shared, so a null BaseConfiguration throws here;
        /// Shared itself never returns null.
        /// </summary>
        [MetaUI.MetaSettingIgnore]
        public int LatencyLevelWarn
        {
            get { return BaseConfiguration.Shared.LatencyLevelWarn; }
            set { BaseConfiguration.Shared.LatencyLevelWarn = value; }
        }

        [MetaUI.MetaSettingIgnore]
        public int LatencyLevelCritical
        {
            get { return BaseConfiguration.Shared.LatencyLevelCritical; }
            set { BaseConfiguration.Shared.LatencyLevelCritical = value; }
        }

        /// <summary>
        /// Defaults are bound to a throwaway BaseConfiguration, whose Shared is created on first
        /// access.
        /// </summary>
        public static DisplaySettings GetDefaults()
        {
            DisplaySettings defaultSettings = new DisplaySettings( new BaseConfiguration() );
            return defaultSettings;
        }

        public List<string> TargetNames { get; set; }

        public void BroadcastChange()
        {
            if( Changed != null )
            {
                Changed( this );
            }
        }

        public override void CopyFrom( SettingsBase copyFrom )
        {
            base.CopyFrom( copyFrom );

            // Only the first CopyFrom into this instance assigns the source's FocusPeriod
            // explicitly; _firstCopy then stays false for the object's lifetime. copyFrom is
            // expected to be a DisplaySettings.
            if( _firstCopy )
            {
                DisplaySettings orig = copyFrom as DisplaySettings;
                FocusPeriod = orig.FocusPeriod;
                _firstCopy = false;
            }

            // Rebinds to the source's owning configuration, so LatencyLevelWarn and
            // LatencyLevelCritical then read and write the source's shared settings.
            this.BaseConfiguration = ( copyFrom as DisplaySettings ).BaseConfiguration;
            // Raised last, so listeners see both the copied values and the new BaseConfiguration.
            BroadcastChange();
        }

        bool _firstCopy = true;
    }
}
