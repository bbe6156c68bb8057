/*
 * Wraps a list of data point buckets as an IDataPointBuckets; the empty constructor makes a new
 * list, while the other stores the caller's list itself, not a copy.
 */
using System.Collections.Generic;

namespace IxdaRex
{
    [Remoting.ConstructClass(Remoting.ConstructType.All)]
    public sealed class SolutionEventArgs : Seldevel.Model.IDataPointBuckets
    {
        // Constructors
        public SolutionEventArgs()
        {
            this.Points = new List<Seldevel.Model.IDataPointBucket>();
        }

        public SolutionEventArgs(List<Seldevel.Model.IDataPointBucket> points)
        {
            this.Points = points;
        }

        // Properties
        public List<Seldevel.Model.IDataPointBucket> Points { get; set; }
    }
}
