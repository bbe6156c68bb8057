using System;
using System.Collections.Generic;
using Remoting;

namespace Seldevel.Model
{
    /// <summary>
    /// A summary of hosts from one or more collectors.
    /// </summary>
    [Contract(1)]
    public interface ISummary : IDisposable
    {
        /// <summary>
        /// Events raised for this summary. Each uses a IxdaRex delegate type.
        /// </summary>
        event IxdaRex.StubResolver          TraceHopEvent;
        event IxdaRex.ConditionInvoker      HostNameResolved;
        event IxdaRex.DriveResolver         SummaryChanged;
        event IxdaRex.DiskList              SummaryRenamed;
        event IxdaRex.NodeSettings          CollectorConfigurationChanged;
        event IxdaRex.DockingPaneManager    CollectorStatusChanged;
        event IxdaRex.DirectoryTree         CollectorTraceIntervalChanged;

        /// <summary>
        /// Identifies this remote object.
        /// </summary>
        [Member(1)]
        string ContractID              { get; set; }

        /// <summary>
        /// Members 2 to 7 repeat the fields of ISummaryDetails with different numbers. Do not
        /// assume the numbers match between the two.
        /// </summary>
        [Member(2)]
        List<ISummaryItem> Hosts       { get; set; }

        /// <summary>
        /// Marks the summary that covers all targets.
        /// </summary>
        [Member(3)]
        bool IsAllTargets              { get; set; }

        /// <summary>
        /// The ID that IPingServer summary calls take.
        /// </summary>
        [Member(4)]
        string UniqueID                { get; set; }

        /// <summary>
        /// The name of the summary, which SetName changes.
        /// </summary>
        [Member(5)]
        string Name                    { get; set; }

        /// <summary>
        /// The database key of the summary.
        /// </summary>
        [Member(6)]
        int DbId                       { get; set; }

        /// <summary>
        /// The configuration ID, which SetConfigID changes.
        /// </summary>
        [Member(7)]
        string ConfigurationID         { get; set; }

        /// <summary>
        /// Sets ConfigurationID through a method.
        /// </summary>
        void SetConfigID(string configID);
        /// <summary>
        /// Adds a host, identified by the pair of collector ID and host ID.
        /// </summary>
        void AddHost(string collectorID, int hostID);
        /// <summary>
        /// Removes a host, identified by the same pair used in AddHost.
        /// </summary>
        void RemoveHost(string collectorID, int hostID);
        /// <summary>
        /// Removes every host that belongs to the given session.
        /// </summary>
        void RemoveAllHostsFromSession(string sessionId);
        /// <summary>
        /// Renames the summary.
        /// </summary>
        void SetName(string NewName);
        /// <summary>
        /// Reports whether any host needs aggregation over the whole data set.
        /// </summary>
        bool AnyRequireEntireDataAggregation();
    }

    /// <summary>
    /// Possible ways the summary list can change.
    /// </summary>
    [Contract(1)]
    public enum SummaryChangeType
    {
        /// <summary>
        /// Members have no explicit values. Keep new ones at the end.
        /// </summary>
        HostAdded, HostRemoved, CollectorPaused, CollectorStarted, HostUpdated
    }
    /// <summary>
    /// Event args for a change to a summary.
    /// </summary>
    [Contract(1)]
    public interface ISummaryChangedEventArgs
    {
        /// <summary>Type of change.</summary>
        [Member(1)]
        SummaryChangeType ChangeType { get; set; }
        
        /// <summary>HostID of interest if HostAdded or CollectorPaused were provided.</summary>
        [Member(2)]
        int HostID { get; set; }
        
        /// <summary>CollectorID is provided for CollectorPaused.</summary>
        [Member(3)]
        string CollectorID { get; set; }

        /// <summary>Not used.</summary>
        [Member(4)]
        string SummaryGuid { get; set; }
    }
	
}
