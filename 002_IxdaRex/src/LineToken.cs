/*
 * Holds one aggregation window, made of a bucket size and a start and end time, as three plain
 * fields behind properties. IsEmpty does not store a flag of its own. Reading it compares
 * BucketSize with a TimeSpan filled in by RegistryToken, and assigning it resets all three fields
 * from values filled in by RegistryToken and PageService. ReplaceRegistry copies every field from
 * another instance.
 */
using System;
namespace IxdaRex
{
    public sealed class LineToken
    {
        /// <summary>
        /// Length of one bucket. No property checks its sign or size, so any TimeSpan, including
        /// zero, is stored unchanged.
        /// </summary>
        public TimeSpan BucketSize
        {
            get
            {
                return bucketSize;
            }
            set
            {
                bucketSize = value;
            }
        }

        public DateTime AggregationStart
        {
            get
            {
                return aggregationStart;
            }
            set
            {
                aggregationStart = value;
            }
        }

        public DateTime AggregationEnd
        {
            get
            {
                return aggregationEnd;
            }
            set
            {
                aggregationEnd = value;
            }
        }

        /// <summary>
        /// Derived from BucketSize alone, so AggregationStart and AggregationEnd never affect what
        /// the getter returns.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                TimeSpan size = BucketSize;
                TimeSpan empty = default(TimeSpan);
                RegistryToken.ReplaceRegistry(ref empty);
                return StreamTree.ReplaceRegistry(size, empty);
            }
            set
            {
                // Every local starts at its default and is then passed by ref, so the value stored
                // is whatever the helper leaves in it, not the default itself.
                TimeSpan size = default(TimeSpan);
                RegistryToken.ReplaceRegistry(ref size);
                BucketSize = size;
                DateTime date = default(DateTime);
                PageService.ReplaceRegistry(ref date);
                AggregationStart = date;
                // The same local is passed to PageService a second time, so AggregationEnd gets
                // the result of that second call, not a copy of AggregationStart.
                PageService.ReplaceRegistry(ref date);
                AggregationEnd = date;
            }
        }

        /// <summary>
        /// Copies all three fields from other, field by field. A null other throws
        /// NullReferenceException before anything is assigned.
        /// </summary>
        public void ReplaceRegistry(LineToken other)
        {
            BucketSize = other.BucketSize;
            AggregationStart = other.AggregationStart;
            AggregationEnd = other.AggregationEnd;
        }

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private TimeSpan bucketSize;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private DateTime aggregationStart;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private DateTime aggregationEnd;
    }
}
