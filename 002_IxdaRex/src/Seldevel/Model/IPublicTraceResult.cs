using System;
using Remoting;

namespace Seldevel.Model
{
    #region TraceComplete event args
    /// <summary>
    /// Event args for one trace step. A step is identified by the collector, the trace number and
    /// the hop number.
    /// </summary>
    [Contract(1)]
    public interface ITraceEventArgs
    {
        /// <summary>
        /// The collector that ran the trace.
        /// </summary>
        [Member(1)]
        string CollectorID    { get; set; }

        /// <summary>
        /// The host that answered at this hop.
        /// </summary>
        [Member(2)]
        int HostID            { get; set; }

        /// <summary>
        /// When the trace ran.
        /// </summary>
        [Member(3)]
        DateTime TraceDate    { get; set; }

        /// <summary>
        /// The trace interval that was in effect.
        /// </summary>
        [Member(4)]
        TimeSpan TraceInterval { get; set; }

        /// <summary>
        /// A long here, while ITraceResult.TraceNumber is an int. Keep the two in mind when
        /// converting between them.
        /// </summary>
        [Member(5)]
        long TraceNumber      { get; set; }

        /// <summary>
        /// Which hop of the route this step covers.
        /// </summary>
        [Member(6)]
        int HopNumber         { get; set; }

        /// <summary>
        /// Set once the whole route has been traced.
        /// </summary>
        [Member(7)]
        bool TraceComplete    { get; set; }

        /// <summary>
        /// Host IDs in route order.
        /// </summary>
        [Member(8)]
        int[] RouteHosts      { get; set; }

        /// <summary>
        /// The latency at this hop.
        /// </summary>
        [Member(9)]
        float Latency         { get; set; }

    }
    #endregion

    /// <summary>
    /// A mailing token for our packets.
    /// </summary>
    [Contract(1)]
    public interface ITraceResult
    {
        /// <summary>
        /// The collector that sent the packet.
        /// </summary>
        [Member(1)]
        string CollectorId   { get; set; }

        /// <summary>
        /// The trace this packet belongs to.
        /// </summary>
        [Member(2)]
        int TraceNumber      { get; set; }

        /// <summary>
        /// When the trace ran.
        /// </summary>
        [Member(3)]
        DateTime TraceDate   { get; set; }

        /// <summary>The packet may have come out of sequence, this is the order it was sent, not neccesarily received.</summary>
        [Member(4)]
        ushort SeqNumber     { get; set; }

        /// <summary>Some protocols don't use TTL=255 for last packet, so we're keeping track here, I hope.</summary>
        [Member(5)]
        float Latency        { get; set; }

        /// <summary>PDR.hostId of host responsible for packet</summary>
        [Member(6)]
        int HopHostID        { get; set; }
        
        /// <summary>
        /// The error text for this packet.
        /// </summary>
        [Member(7)]
        string ErrorMsg      { get; set; }

        /// <summary>Warning: may not be defined for some traceroute types</summary>
        [Member(8)]
        bool IsEndpoint      { get; set; }

        /// <summary>
        /// Whether the packet got no reply within its time limit.
        /// </summary>
        [Member(9)]
        bool TimedOut        { get; set; }

        /// <summary>
        /// (internal) Will be true when a complete trace has been obtained.  If this hop was an endpoint,
        /// a complete trace is obtained for free.  If the target host is still expected to come back at
        /// index count at end, this will still be true - however IsEndpoint will be false.
        /// </summary>
        [Member(10)]
        bool Completed       { get; set; }
    }
}
