/*
 * Contract for one collector bound to a session and a target host. Start, Pause and Close each
 * return the resulting CollectorStatus. Events report status, persistence mode, comments, host
 * names, configuration, trace interval, trace hops, alert flags and UI notices. Queries read
 * hosts, comments, statistics and data-point buckets over time ranges. EnsureSampleRangeLoaded and
 * PersistEntities move data in and out, and GetCsvString exports it as text.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using Seldevel.Persistence;
using Seldevel.Model;
using System.Net;
using Seldevel.PacketGenerator;
using Seldevel.Common;
using Seldevel.Settings;
using IxdaRex;

namespace Seldevel.Controller
{
    public interface ICollector
    {
        event OutlineService HostHasAlertChanged;

        IHost TargetHost { get; }
        string CollectorId { get; }
        string SessionID { get; }
        string OriginalTarget { get; }
        bool RequiresEntireDataAggregation();

        event StubResolver TraceHopEvent;
        /// <summary>
        /// Raised through the ProcessDesigner delegate with ICollectorStatusEventArgs, carrying the
        /// collector ID, the action and the new status.
        /// </summary>
        event ProcessDesigner StatusChanged;
        event DeviceResolver PersistenceModeChanged;
        event BuilderEventArgs CommentsChanged;
        event ConditionInvoker HostNameChanged;
        event NodeSettings ConfigurationChanged;
        event DirectoryTree TraceIntervalChanged;

        SessionPersistenceMode GetPersistenceMode();
        void SetPersistenceMode(SessionPersistenceMode newMode);
        bool HostHasAlert(int hostID);
        CollectorStatus GetStatus();
        /// <summary>
        /// These return the status after the call, so a caller can check the outcome without a
        /// separate GetStatus.
        /// </summary>
        CollectorStatus Close();
        CollectorStatus Start();
        CollectorStatus Pause();

        List<IComment> GetComments();
        IComment UpdateComment(IComment comment, CommentAction action);
        IHost GetTargetHost();
        IHost GetHost(int hostID);
        int FindHostByIP(IPAddress ip);
        IHost[] GetHosts(int[] hostIDs);
        string GetConfigurationName();
        void SetConfiguration(string configID);
        string GetConfigurationID();
        void SetTraceInterval(TimeSpan interval);
        TimeSpan GetTraceInterval();
        IDateTimeRange GetDataTemporals();
        void EnsureSampleRangeLoaded(DateTime startTime, DateTime endTime, int extraSamplesBefore);

        float GetTargetHostAverageLatency(DateTime startTime, DateTime endTime);
        bool HasBeenPersisted();

        /// <summary>
        /// One stat query takes host IDs and the other has no host parameter; both pick statistics
        /// by StatDefIDs over the same start and end pair.
        /// </summary>
        IRouteHostStats GetTraceStatsByHostIDs(int[] hostIDs, DateTime startDatime, DateTime endDatime, int[] StatDefIDs);
        IRouteHostStats GetTraceStats(DateTime startDatime, DateTime endDatime, int[] StatDefIDs);

        void PersistEntities(string progressLoaderID);

        IDataPointBuckets GetDataPointBuckets(int hostID, DateTime startTime, DateTime endTime, long ticksPerPoint, bool includeJitter);
        /// <summary>
        /// maxDiffMinutes is a double, so fractional tolerances such as 0.5 minutes can be passed.
        /// </summary>
        IComment GetComment(DateTime date, double maxDiffMinutes);

        IHostEvents GetHostEvents(int hostID);

        void ReResolveDnsName(int hostID);
        void RenameHost(int hostID, string newName);
        event Action<string> UINotice;

        string GetCsvString(bool wideFormat, string dateFormat, long focusDateStart, long focusDateEnd);
    }
}
