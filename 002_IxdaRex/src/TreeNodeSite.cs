/*
 * Holds the list of buckets returned as IDataPointBuckets. The parameterless constructor starts
 * with an empty list. The other constructor stores the given list reference as it is, so changes
 * to that list show through Points.
 */
using System.Collections.Generic;
using Seldevel.Model;
namespace IxdaRex
{
    [Remoting.ConstructClass(Remoting.ConstructType.All)]
    public sealed class TreeNodeSite : IDataPointBuckets
    {
        public List<IDataPointBucket> Points
        {
            get
            {
                return points;
            }
            set
            {
                points = value;
            }
        }

        public TreeNodeSite()
            : base()
        {
            Points = new List<IDataPointBucket>();
        }

        public TreeNodeSite(List<IDataPointBucket> points)
        {
            Points = points;
        }

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private List<IDataPointBucket> points;
    }
}
