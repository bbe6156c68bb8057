/*
 * Remoting result carrying only an OpenSquadResultStatus value.
 */
using Remoting;

namespace Seldevel.Controller
{
    [Remoting.Contract(1)]
    public interface IOpenSquadResult
    {
        [Remoting.Member(1)]
        OpenSquadResultStatus Status { get; set; }
    }
}
