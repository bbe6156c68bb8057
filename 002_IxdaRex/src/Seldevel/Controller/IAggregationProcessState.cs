/*
 * Remoting contract exposing only a read-only Started flag.
 */
using Remoting;

namespace Seldevel.Controller
{
    [Remoting.Contract(1)]
    public interface IAggregationProcessState
    {
        bool Started { get; }
    }
}
