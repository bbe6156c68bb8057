/*
 * Contract for host environment facts: OS, about info, app data folder, machine and user name.
 */
using Seldevel.Common;

namespace IxdaRex
{
	public interface PathSite
    {
        ProductOS ProductOS { get; }
        FileEditor AboutInfo { get; }
        string AppDataFolder { get; }

        string IncreaseConfig();
        
        string MachineName { get; }
        string Username { get; }
    }
}
