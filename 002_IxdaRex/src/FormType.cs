/*
 * Host type that a ViewToken converts into implicitly, copying its alias name, host ID, IP address
 * and host name into a new instance.
 */
using Remoting;
using Seldevel.Model;

namespace IxdaRex
{
    [ConstructClass(ConstructType.All)]
	public sealed class FormType : BasicHost, IHost
	{
        public FormType() {
        }

        public static implicit operator FormType(ViewToken host) {
            return new FormType {
                AliasName = host.AliasName,
                HostID = host.HostID,
                IPAddress = host.IPAddress,
                HostName = host.HostName
            };
        }

        public static implicit operator ViewToken(FormType license) {
            return null;
        }
    }
}
