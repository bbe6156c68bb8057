/*
 * Remoting enum from Initialized 0 to Closed 3, used by ICollectorStatusEventArgs.Action.
 */
using Remoting;

namespace Seldevel.Controller
{
    [Remoting.Contract(1)]
    public enum CollectorAction
    {
        Initialized,
        Started,
        Paused,
        Closed,
    }
}
