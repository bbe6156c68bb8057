/*
 * Holds an IP address and a physical (MAC) address as a read-only pair.
 */
namespace IxdaRex
{
    using System.Diagnostics;
    using System.Net;
    using System.Net.NetworkInformation;

    public sealed class MenuSite
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IPAddress ip;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly PhysicalAddress macAddress;

        /// <summary>
        /// Both values are stored as given, with no null checks, and stay fixed because the fields
        /// are readonly.
        /// </summary>
        public MenuSite(IPAddress ip, PhysicalAddress macAddress)
        {
            this.ip = ip;
            this.macAddress = macAddress;
        }

        public IPAddress IP
        {
            get
            {
                return this.ip;
            }
        }

        public PhysicalAddress MacAddress
        {
            get
            {
                return this.macAddress;
            }
        }
    }
}
