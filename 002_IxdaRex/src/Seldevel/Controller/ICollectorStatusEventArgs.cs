/*
 * Remoting payload for a status change: collector ID, the CollectorAction taken and the resulting
 * CollectorStatus; ProcessDesigner handlers receive it.
 */
using Remoting;

namespace Seldevel.Controller
{
    [Remoting.Contract(1)]
    public interface ICollectorStatusEventArgs
    {
        [Remoting.Member(1)]
        string CollectorID { get; set; }
        [Remoting.Member(2)]
        CollectorAction Action { get; set; }
        [Remoting.Member(3)]
        CollectorStatus NewStatus { get; set; }
    }
}
