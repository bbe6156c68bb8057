/*
 * Remoting status enum from Uninitialized 0 to Closing 4; ICollector lifecycle calls return it.
 */
using Remoting;

namespace Seldevel.Controller
{
    [Remoting.Contract(1)]
    public enum CollectorStatus
    {
        Uninitialized,
        Closed,
        Running,
        Paused,
        Closing
    };
}
