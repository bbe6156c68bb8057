/*
 * Collects the samples that fall into one bucket. Each latency passed to ReplaceRegistry is sorted
 * by the ToolboxQueue tests: one kind counts as a lost packet, another kind marks the bucket as
 * not participating, and any other value updates a running average. The remaining properties hold
 * bucket metadata set by the builder, namely the unit number, period, start-trace flag, first
 * latency, jitter and the sample index range. The getters derive the loss percentage and whether
 * the bucket has data.
 */
using Seldevel.Model;

namespace IxdaRex
{
    [Remoting.ConstructClass(Remoting.ConstructType.All)]
    public sealed class PackageSettings : IDataPointBucket
    {
        public long Period
        {
            get
            {
                return period;
            }
            set
            {
                period = value;
            }
        }

        public bool IsStartTrace
        {
            get
            {
                return isStartTrace;
            }
            set
            {
                isStartTrace = value;
            }
        }

        /// <summary>
        /// Bucket number, used by the builder to decide when a sample opens a new bucket.
        /// </summary>
        public int UnitNumber
        {
            get
            {
                return unitNumber;
            }
            set
            {
                unitNumber = value;
            }
        }

        public float FirstLatency
        {
            get
            {
                return firstLatency;
            }
            set
            {
                firstLatency = value;
            }
        }

        public float Jitter
        {
            get
            {
                return jitter;
            }
            set
            {
                jitter = value;
            }
        }

        /// <summary>
        /// Applies the same lost-packet test that ReplaceRegistry uses, but to FirstLatency.
        /// </summary>
        public bool FirstIsLost
        {
            get
            {
                return ToolboxQueue.JoinNode(FirstLatency);
            }
        }

        public bool FirstIsNotParticipating
        {
            get
            {
                return ToolboxQueue.HideBookmark(FirstLatency);
            }
        }

        public float AverageLatency
        {
            get
            {
                return averageLatency;
            }
            set
            {
                averageLatency = value;
            }
        }

        public short LatencyCount
        {
            get
            {
                return latencyCount;
            }
            set
            {
                latencyCount = value;
            }
        }

        public bool HasNotParticipating
        {
            get
            {
                return hasNotParticipating;
            }
            set
            {
                hasNotParticipating = value;
            }
        }

        /// <summary>
        /// Uses float arithmetic, so there is no integer truncation. For example, 3 latencies and 1
        /// lost gives 100 * 1 / 4 = 25. With no latencies the result is 100 when anything was lost
        /// and 0 otherwise, which avoids dividing by zero.
        /// </summary>
        public float LostPacketPc
        {
            get
            {
                if (LatencyCount == 0)
                {
                    if (LostPacketCount > 0)
                        return 100f;
                    return 0f;
                }
                return 100f * LostPacketCount / (LatencyCount + LostPacketCount);
            }
        }

        public short LostPacketCount
        {
            get
            {
                return lostPacketCount;
            }
            set
            {
                lostPacketCount = value;
            }
        }

        public bool HasLostPackets
        {
            get
            {
                return LostPacketCount > 0;
            }
        }

        /// <summary>
        /// One not-participating sample is enough to make this false, whatever number of latencies
        /// was averaged.
        /// </summary>
        public bool HasData
        {
            get
            {
                return LatencyCount > 0 && !HasNotParticipating;
            }
        }

        /// <summary>
        /// Highest sample-set index in the bucket. Together with SampleSetIndexStart it gives the
        /// window used for jitter.
        /// </summary>
        public int SampleSetIndexEnd
        {
            get
            {
                return sampleSetIndexEnd;
            }
            set
            {
                sampleSetIndexEnd = value;
            }
        }

        public int SampleSetIndexStart
        {
            get
            {
                return sampleSetIndexStart;
            }
            set
            {
                sampleSetIndexStart = value;
            }
        }

        /// <summary>
        /// The two ToolboxQueue tests are tried in order, so a value matching the lost test is
        /// never averaged. The running mean rebuilds the total from the old average. For example,
        /// an average of 10 over 2 samples plus a new 16 gives 36 / 3 = 12. A NaN result falls back
        /// to idHeader.
        /// </summary>
        public void ReplaceRegistry(float latency)
        {
            if (ToolboxQueue.JoinNode(latency))
            {
                LostPacketCount++;
            }
            else if (ToolboxQueue.HideBookmark(latency))
            {
                HasNotParticipating = true;
            }
            else
            {
                float total = AverageLatency * LatencyCount + latency;
                // LatencyCount is a short, so more than 32767 latencies would wrap it in an
                // unchecked context.
                LatencyCount++;
                AverageLatency = total / LatencyCount;
                if (float.IsNaN(AverageLatency))
                    AverageLatency = ToolboxQueue.idHeader;
            }
        }

        public PackageSettings()
            : base()
        {
        }

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private long period;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool isStartTrace;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private int unitNumber;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private float firstLatency;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private float jitter;

        /// <summary>
        /// Starts at idHeader rather than 0. The first real latency replaces it, because the old
        /// average is multiplied by a count of zero.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private float averageLatency = ToolboxQueue.idHeader;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private short latencyCount;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool hasNotParticipating;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private short lostPacketCount;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private int sampleSetIndexEnd;

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        private int sampleSetIndexStart;
    }
}
