using System.Collections.Generic;
using Remoting;

namespace Seldevel.Model
{
    /// <summary>
    /// This dataclass/interface is sent up from the server to be used for charting
    /// multiple bundles of data, optimized for passing by value and being able to
    /// handle insufficiently random access from remoting and provide event notification
    /// to hook the list.childchanged event on the chartcontrol.
    /// (This is implemented in RemotingTypes.dll and the client project uses the 
    /// implementation.)
    /// </summary>
    [Contract(1)]
    public interface IDataPointBuckets
    {
        /// <summary>
        /// The buckets to chart, one item per bucket.
        /// </summary>
        [Member(1)]
        List<IDataPointBucket> Points { get; set; }
    }
}
