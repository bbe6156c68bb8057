/*
 * Collects a provider from ActionFactory.ProcessTextFile, the PcitureResolver flag, the OS version
 * string and QueueSet.About, and passes them with the profile name, license and control ID to the
 * injected ping server's SavePP2.
 */
using System.Threading.Tasks;
using Foundation;
using Seldevel.Controller;
using Seldevel.Licensing;

namespace IxdaRex
{
    public sealed class AspectFactory: MenuItemSet
    {
        private readonly IPingServer pingServer;

        public AspectFactory(IPingServer pingServer)
        {
            this.pingServer = pingServer;
        }

        /// <summary>
        /// controlID is -1 when the caller omits it. The task from SavePP2 is returned without
        /// awaiting, so its faults surface only to whoever awaits the result.
        /// </summary>
        public Task<byte[]> IncreaseConfig(string profileName, ILicense license, int controlID = -1)
        {
            var provider = ActionFactory.ProcessTextFile();
            return pingServer.SavePP2(profileName, provider, PcitureResolver.optionsInitialized, NSProcessInfo.ProcessInfo.OperatingSystemVersionString, QueueSet.About.ToString(), controlID, license);
        }
    }
}
