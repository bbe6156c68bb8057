/*
 * Read-only Remoting range with a Period, a start and an end; the interface does not tie Period to
 * End minus Start.
 */
using System;
using Remoting;

namespace Seldevel.Common
{
    [Remoting.Contract(1)]
    public interface ITemporalRange
    {
        [Remoting.Member(1)]
        TimeSpan Period { get;}
        [Remoting.Member(2)]
        DateTime StartDatime { get;}
        [Remoting.Member(3)]
        DateTime EndDatime { get; }
    }
}
