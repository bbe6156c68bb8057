/*
 * Remoting contract for one host's events: trace hops and name changes, identified by a ContractID
 * string and a HostID.
 */
using Remoting;
using IxdaRex;

namespace Seldevel.Controller
{
    [Remoting.Contract(1)]
    public interface IHostEvents
    {
        event StubResolver TraceHop;
        event ConditionInvoker HostNameChanged;

        [Remoting.Member(1)]
        string ContractID { get; set; }
        [Remoting.Member(2)]
        int HostID { get; set; }
    }
}
