using MetaUI;
using Remoting;

namespace Seldevel.Model
{
    /// <summary>
    /// This dataclass/interface is used as a transfer mechanism from the chartcontrol to Model 
    /// for the aggregation process.  If a host makes an unusual jump from one hop to another, or if the
    /// list appears sparse, that is not an error related to the data aggregation service but rather to one
    /// of the collectors being strange.
    /// </summary>
    [Contract(1)]
    public interface IDataPointBucket
    {
        /// <summary>
        /// The startTicks of the bucket.
        /// </summary>
        [Member(1)]
        long Period               { get; set; }
        
        /// <summary>
        /// Originally used by the BinarySerializer code to relay to us that the trace was dodgy.
        /// </summary>
        [Member(2)]
        bool IsStartTrace         { get; set; }

        /// <summary>
        /// If the first packet was a lost packet, it's latency here will be zero.
        /// </summary>
        [Member(3)]
        float FirstLatency        { get; set; }
        
        /// <summary>
        /// The average standing latency over the entire bucket.
        /// </summary>
        [Member(4)]
        float AverageLatency      { get; set; }
        
        /// <summary>
        /// The number of latency packets in the bucket.
        /// </summary>
        [Member(5)]
        short LatencyCount        { get; set; }
        
        /// <summary>
        /// This flag is set if there were any lost packets in the list.
        /// </summary>
        [Member(6)]
        bool HasNotParticipating  { get; set; }
        
        /// <summary>
        /// If there were lost packets in the list, this is the number of them.
        /// </summary>
        [Member(7)]
        short LostPacketCount     { get; set; }
        
        /// <summary>
        /// The jitter for the bucket. Its unit is not stated.
        /// </summary>
        [Member(8)]
        float Jitter              { get; set; }
        
        /// <summary>
        /// When we extend collector ranges into each other, we may have connectivity selectable networks
        /// that have skipped hostIDs.  It's safer design to format it like this.  The client should associate
        /// a PDR and this index.
        /// </summary>
        [Member(9)]
        int UnitNumber            { get; set;  }

        /// <summary>
        /// Property that determines if the series should appear as not participating
        /// (red area) on the bar-chart.
        /// </summary>
        bool FirstIsNotParticipating { get; }

        /// <summary>
        /// Percentage of not participating packets.
        /// </summary>
        float LostPacketPc           { get; }

        /// <summary>
        /// Is this point a no data stretch in the aggregation?  Or is it an actual point
        /// with some data that we should have plotted.
        /// </summary>
        bool HasData                 { get; }
    }
}
