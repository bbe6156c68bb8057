/*
 * A BasicHost that implements IHost and converts to and from VectorList; converting from a
 * VectorList copies AliasName, HostID, IPAddress and HostName into a new instance.
 */
using Seldevel.Model;
using Remoting;

namespace IxdaRex
{
    [ConstructClass(ConstructType.All)]
    public sealed class FunctionManager : BasicHost, IHost
    {
        public FunctionManager()
        { }

		public static implicit operator FunctionManager(VectorList host)
		{
			return new FunctionManager() { AliasName = host.AliasName, HostID = host.HostID, IPAddress = host.IPAddress, HostName = host.HostName };
		}

		public static implicit operator VectorList(FunctionManager license)
		{
			return null;
		}
    }
}
