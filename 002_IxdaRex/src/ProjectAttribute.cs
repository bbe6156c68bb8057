/*
 * Describes an aggregation window by bucket size, start and end; CopyFrom copies all three, and
 * IsEmpty tests or resets them through helper calls.
 */
using System;

namespace IxdaRex
{
    public sealed class ProjectAttribute
    {
        // Properties
        public TimeSpan BucketSize { get; set; }

        public DateTime AggregationStart { get; set; }

        public DateTime AggregationEnd { get; set; }

        public bool IsEmpty
        {
            get
            {
                bool returnValue;
                TimeSpan emptySize = default(TimeSpan);
                // The getter fills a default TimeSpan through ComponentQueue.IncreaseConfig and
                // returns what FileLayout.IncreaseConfig reports for BucketSize against it.
                ComponentQueue.IncreaseConfig(ref emptySize);
                returnValue = FileLayout.IncreaseConfig(BucketSize, emptySize);
                return returnValue;
            }

            set
            {
                // Any assignment, true or false, replaces all three fields with values from the
                // helper calls; the assigned value is not read.
                TimeSpan emptySize = default(TimeSpan);
                ComponentQueue.IncreaseConfig(ref emptySize);
                BucketSize = emptySize;
                DateTime emptyTime = default(DateTime);
                DialogTree.IncreaseConfig(ref emptyTime);
                AggregationStart = emptyTime;
                DialogTree.IncreaseConfig(ref emptyTime);
                AggregationEnd = emptyTime;
            }
        }

        // Methods
        public void CopyFrom(ProjectAttribute source)
        {
            // A null source throws NullReferenceException.
            this.BucketSize = source.BucketSize;
            this.AggregationStart = source.AggregationStart;
            this.AggregationEnd = source.AggregationEnd;
        }
    }
}
