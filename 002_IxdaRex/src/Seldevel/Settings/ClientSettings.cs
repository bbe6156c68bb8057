/*
 * Top-level client settings holding general and internet groups and a list of client
 * configurations. Initialize guarantees at least one entry: a configuration with the default
 * localized name and a fresh GUID. After that, GetDefaultConfiguration, which returns the first
 * entry, finds a value. WorkStationSettings and its Windows and Mac subclasses add plain
 * properties that carry no Setting attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seldevel.Settings;

namespace Seldevel.Settings
{
    public class ClientSettings : SettingsBase
    {
        public ClientSettings()
        {
            Configurations = new List<ClientConfiguration>();
            General = new GeneralSettings();
            Internet = new InternetSettings(); ;
        }

        [Setting]
        public GeneralSettings General { get; set; }

        [Setting]
        public InternetSettings Internet { get; set; }

        [Setting]
        public List<ClientConfiguration> Configurations { get; set; }

        /// <summary>
        /// Adds only when the list is empty; an existing list is left as it is, even if its entries
        /// lack IDs.
        /// </summary>
        public override void Initialize()
        {
            if( Configurations.Count == 0 )
            {
                ClientConfiguration newConfig = new ClientConfiguration( new SharedConfiguration() );
                newConfig.Name = LocalizationResources.Strings.Config_Name_Default;
                newConfig.ID = Guid.NewGuid().ToString();
                Configurations.Add( newConfig );
            }
        }

        public ClientConfiguration GetDefaultConfiguration()
        {
            return Configurations.FirstOrDefault();
        }

        /// <summary>
        /// A null or empty ID falls back to the first configuration. An unknown ID returns null,
        /// not the default.
        /// </summary>
        public ClientConfiguration GetConfiguration( string configID )
        {
            if( string.IsNullOrEmpty( configID ) )
            {
                return GetDefaultConfiguration();
            }

            return Configurations.FirstOrDefault( c => c.ID == configID );
        }
    }

    public class WorkStationSettings : ClientSettings
    {
        public WorkStationSettings()
        {
        }

        public bool LaunchOnStartup { get; set; }

        public DateTime HideMaintReminderTill { get; set; }
    }

    public class WindowsSettings : WorkStationSettings
    {
        public WindowsSettings()
        {
        }

        public bool MinimizeToTray { get; set; }
    }

    public class MacSettings : WorkStationSettings
    {
        public MacSettings()
        {
        }

        public bool DoSomeCoolMacThing { get; set; }
    }
}
