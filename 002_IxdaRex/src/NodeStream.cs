/*
 * Settings group for a web server, stored as ServerSettings.WebServerSettings, with an on/off
 * switch, a port and optional credentials; its attributes give the values false, 7464 and true.
 */
using Seldevel.Settings;
using Seldevel.Common;

namespace IxdaRex
{
    public sealed class NodeStream : SettingsBase
    {
        [Setting("false", ProductOS.NotSpecified, true)]
        public bool ServerEnabled { get; set; }

        [Setting("7464", ProductOS.NotSpecified, true)]
        public int Port { get; set; }

        [Setting("true", ProductOS.NotSpecified, true)]
        public bool Authenticate { get; set; }

        [Setting]
        public string Username { get; set; }

        [Setting]
        public string Password { get; set; }
    }
}
