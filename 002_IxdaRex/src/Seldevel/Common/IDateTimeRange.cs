/*
 * Remoting pair of settable Start and End DateTimes; ICollector.GetDataTemporals returns one.
 */
using System;
using Remoting;

namespace Seldevel.Common
{
    [Remoting.Contract(1)]
    public interface IDateTimeRange
    {
        [Remoting.Member(1)]
        DateTime Start { get; set; }
        [Remoting.Member(2)]
        DateTime End { get; set; }
    }
}
