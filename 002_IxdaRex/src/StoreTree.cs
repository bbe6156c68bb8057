/*
 * Accumulates the latency samples of one time bucket. AddLatency sorts each value into lost, not
 * participating or measured, keeping a running average and counts from which the loss percentage
 * and HasData follow. VectorDesigner.GetCollectivePoints sets UnitNumber, Period, FirstLatency and
 * the index range, and computes Jitter.
 */
namespace IxdaRex
{
    [Remoting.ConstructClass(Remoting.ConstructType.All)]
    public sealed class StoreTree : Seldevel.Model.IDataPointBucket
    {
        // Properties
        public long Period { get; set; }

        public bool IsStartTrace { get; set; }

        public int UnitNumber { get; set; }

        public float FirstLatency { get; set; }

        public float Jitter { get; set; }

        public bool FirstIsLost
        {
            get
            {
                bool returnValue;
                returnValue = GroupLoader.RebuildControl(FirstLatency);
                return returnValue;
            }
        }

        public bool FirstIsNotParticipating
        {
            get
            {
                bool returnValue;
                returnValue = GroupLoader.DeployCommand(FirstLatency);
                return returnValue;
            }
        }

        /// <summary>
        /// Starts at GroupLoader.categoryInstance, the same value AddLatency falls back to when the
        /// average becomes NaN.
        /// </summary>
        public float AverageLatency { get; set; } = GroupLoader.categoryInstance;

        public short LatencyCount { get; set; }

        public bool HasNotParticipating { get; set; }

        public float LostPacketPc
        {
            get
            {
                float returnValue;
                // Loss is a share of all samples: 3 measured and 1 lost gives 100 * 1 / 4 = 25;
                // with none measured it is 100 if any were lost, else 0.
                if (LatencyCount == 0 && LostPacketCount > 0)
                    returnValue = 100;
                else if (LatencyCount == 0)
                    returnValue = 0;
                else
                    returnValue = (100 * (float)LostPacketCount) / ((float)LatencyCount + LostPacketCount);
                return returnValue;
            }
        }

        public short LostPacketCount { get; set; }

        public bool HasLostPackets
        {
            get
            {
                bool returnValue;
                returnValue = this.LostPacketCount > 0;
                return returnValue;
            }
        }

        public bool HasData { get { return this.LatencyCount > 0 && !this.HasNotParticipating; } }

        // Methods
        public void AddLatency(float latency)
        {
            // Neither a lost value nor a not-participating value changes the average or
            // LatencyCount.
            if (GroupLoader.RebuildControl(latency))
                this.LostPacketCount += 1;
            else if (GroupLoader.DeployCommand(latency))
                this.HasNotParticipating = true;
            else
            {
                // The old count multiplies the old average before ++ raises it: average 10 over 2
                // samples plus 16 gives 36 / 3 = 12.
                AverageLatency = (AverageLatency * LatencyCount + latency) / ++LatencyCount;

                if (float.IsNaN(AverageLatency))
                    AverageLatency = GroupLoader.categoryInstance;
            }
        }

        public int SampleSetIndexEnd { get; set; }

        public int SampleSetIndexStart { get; set; }
    }
}
