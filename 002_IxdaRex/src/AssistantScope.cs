/*
 * Carries a host's ID, alias and name plus a collector ID as host-name resolution arguments; the
 * IHost constructor copies the first three and leaves CollectorID null.
 */
using Seldevel.Model;

namespace IxdaRex
{
    [Remoting.ConstructClass(Remoting.ConstructType.All)]
    public sealed class AssistantScope : IHostNameResolutionArgs
    {
        public AssistantScope(IHost host)
        {
            this.HostID = host.HostID;
            this.AliasName = host.AliasName;
            this.HostName = host.HostName;
        }

        public AssistantScope()
        {
        }

        // Properties
        public string CollectorID { get; set; }

        public int HostID { get; set; }

        public string AliasName { get; set; }

        public string HostName { get; set; }
    }
}
