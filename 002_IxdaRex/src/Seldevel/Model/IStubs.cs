using System;
using Remoting;

namespace Seldevel.Model
{
    /// <summary>Stub interfaces containing the fewest properties needed to remote information from
    /// the server to the client.  Not all of these are used in the final product as some properties
    /// are not considered useful by the Client app.  The actual objects may support unused functionality,
    /// however.  We're just planning on serializing a subset.
    /// </summary>
    [Contract(1)]
    public interface ISettingsChangedEventArgs
    {
        /// <summary>An update is occuring to a client settings...  This is not a server true client settings unless
        /// the collectorID is blank.</summary>
        [Member(1)]
        string CollectorID      { get; set; }

        /// <summary>Either the ID of a collector for which the client wants to set special settings, of a meta ID
        /// that is used to create whatever indication the client needs to know that the collector uses settings
        /// depending on that metaID, or blank for global client settings.</summary>
        [Member(2)]
        string ConfigID         { get; set; }
    }

    /// <summary>
    /// Event args sent when a scheduled trace starts.
    /// </summary>
    [Contract(1)]
    public interface INextTraceStartedEventArgs
    {
        /// <summary>(Unused in Mac) UID of the next state a server for which a scheduled trace
        /// has started.  Note that the event handler is never made null in the server, 
        /// which is cleared of all history as soon as IPingServer.CloseSession/CreateSession is called,
        /// after memory is collected and such.</summary>
        [Member(1)]
        long TraceNum               { get; set; }

        /// <summary>When the trace will run.  This is a copy of true information with the aim of allowing the client to schedule a sync'ed event with
        /// the trace and get the exact TimeSpan between calls to LT current.</summary>
        [Member(2)]
        DateTime TraceDatime        { get; set; }

        /// <summary>The time our alignment snippets (TimePoints) are over which is the same as that between all the states.</summary>
        [Member(3)]
        TimeSpan TraceInterval      { get; set; }

        /// <summary>The collectorID of the ICollector.</summary>
        [Member(4)]
        string CollectorID          { get; set; }
    }
}
