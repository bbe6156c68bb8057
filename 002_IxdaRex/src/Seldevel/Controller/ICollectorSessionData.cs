/*
 * Remoting pair of collector ID and session ID, both strings.
 */
using Remoting;


namespace Seldevel.Controller
{
    [Remoting.Contract(1)]
    public interface ICollectorSessionData
    {
        [Remoting.Member(1)]
        string CollectorID { get; set; }
        [Remoting.Member(2)]
        string SessionID { get; set; }
    }
}
