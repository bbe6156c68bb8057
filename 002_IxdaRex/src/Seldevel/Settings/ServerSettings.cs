/*
 * Top-level server settings: default configuration and squad identifiers, a database folder, the
 * server configuration list, and web server, email and ad hoc groups. The constructor creates each
 * group, so none starts null. Unlike ClientSettings, Initialize adds nothing, so Configurations
 * may stay empty. WindowsServerSettings adds no members.
 */
using System.Collections.Generic;
using Seldevel.Common;
using Seldevel.Settings;
using IxdaRex;

namespace Seldevel.Settings
{
    public class ServerSettings : SettingsBase
    {
        public ServerSettings()
        {
            Configurations = new List<ServerConfiguration>();
            WebServerSettings = new NodeStream();
            EmailSettings = new Server.EmailSettings();
            AdHocSettings = new Server.AdHocSettings();
        }

        [Setting]
        public string DefaultConfigID { get; set; }

        [Setting]
        public string LastSquadGuid { get; set; }

        [Setting]
        public string DefaultSquad { get; set; }

        [Setting]
        public string DatabaseFolder { get; set; }

        [Setting]
        public List<ServerConfiguration> Configurations { get; set; }


        [Setting]
        public NodeStream WebServerSettings { get; set; }

        [Setting]
        public Server.EmailSettings EmailSettings { get; set; }

        [Setting]
        public Server.AdHocSettings AdHocSettings { get; set; }

        public override void Initialize()
        {
        }
    }

	public class WindowsServerSettings : ServerSettings
	{
		public WindowsServerSettings()
		{
		}
    }


}
