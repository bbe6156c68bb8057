/*
 * Remoting payload giving a host ID and whether that host has an alert.
 */
using Remoting;

namespace Seldevel.Controller
{
    [Remoting.Contract(1)]
    public interface IHostHasAlertChangedArgs
    {
        [Remoting.Member(1)]
        int HostID { get; set; }
        [Remoting.Member(2)]
        bool HasAlert { get; set; }
    }
}
