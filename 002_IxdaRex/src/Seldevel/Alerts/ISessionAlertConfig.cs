/*
 * Remoting pair linking an alert ID to a host ID; IAlertSystem returns these per session.
 */
using Remoting;


namespace Seldevel.Alerts
{
    [Remoting.Contract(1)]
    public interface ISessionAlertConfig
    {
        [Remoting.Member(1)]
        int AlertId { get; set; }
        [Remoting.Member(2)]
        int HostId { get; set; }
    }
}
