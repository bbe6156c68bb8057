/*
 * Internet-related client settings, saved through SettingsBase attributes: two whois server names,
 * an automatic update check flag, and a proxy server's address, port and credentials.
 */
namespace Seldevel.Settings
{
    public class InternetSettings : SettingsBase
    {
        public InternetSettings()
        {
        }

        [Setting]
        public string WhoisServerStdLookups { get; set; }

        [Setting]
        public string WhoisServerIPBlockLookups { get; set; }

        [Setting]
        public bool CheckForUpdatesAutomatically { get; set; }

        [Setting]
        public string ProxyServer { get; set; }

        [Setting]
        public int ProxyServerPort { get; set; }

        [Setting]
        public string ProxyUsername { get; set; }

        [Setting]
        public string ProxyPassword { get; set; }
    }
}
