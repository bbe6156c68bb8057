/*
 * General client options saved through SettingsBase, plus a Changed event for listeners. CopyFrom
 * copies through the base class and then always calls BroadcastChange, so listeners hear of every
 * copy whether or not any value differed. GetDefaults returns a new instance and adds nothing
 * beyond what the constructor and attributes give.
 */
using System;
using Seldevel.Common;
using Seldevel.Settings;

namespace Seldevel.Settings
{
    public class GeneralSettings : SettingsBase
    {
        public GeneralSettings()
        {
        }

        /// <summary>
        /// Raised only by BroadcastChange, which CopyFrom calls after each copy.
        /// </summary>
        public event GeneralSettingsChangedHandler Changed;

        public static GeneralSettings GetDefaults()
        {
            GeneralSettings defaultSettings = new GeneralSettings();
            return defaultSettings;
        }

        /// <summary>
        /// Does nothing when no handler is attached; handlers receive this instance.
        /// </summary>
        public void BroadcastChange()
        {
            if( Changed != null )
            {
                Changed( this );
            }
        }

        /// <summary>
        /// The base copy runs first so handlers see the new values.
        /// </summary>
        public override void CopyFrom( SettingsBase copyFrom )
        {
            base.CopyFrom( copyFrom );
            BroadcastChange();
        }

        #region Welcome Screen

        [Setting( 5, ProductOS.NotSpecified, true )]
        public int ShowWelcomeScreen { get; set; }

        #endregion

        [Setting]
        public bool IconInToolTray { get; set; }

        #region Load Last Session on Open

        [Setting]
        public bool LoadLastSessionOnOpen { get; set; }

        #endregion

        #region Show Round-trip time row

        [Setting( true, ProductOS.NotSpecified, true )]
        public bool ShowRoundTripTimeRow { get; set; }

        #endregion

        [Setting]
        public bool MinimizeWhenWindowClosed { get; set; }

        [Setting]
        public bool IncludeSettingsNameInTargetDesc { get; set; }

        [Setting]
        public bool AutoShowFinalDestOnDefaultSummary { get; set; }

        [Setting]
        public bool AutoShowTimelineGraphsForTargetsOnSummary { get; set; }

        [Setting( DefaultValue = false )]
        public bool ForceRunAsService { get; set; }

        [Setting( DefaultValue = false )]
        public bool ConnectionTesting { get; set; }

        [Setting( DefaultValue = null )]
        public DateTime HideMaintReminderTill { get; set; }
    }
}
