using MetaUI;
using IxdaRex;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Settings;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace Seldevel.Controller
{
    /// <summary>
    /// DI interface for IPingServer, which the client uses to call the server.
    /// </summary>
    public interface IPingServer : IDisposable
    {
        /// <summary>
        /// Events raised by the server toward the client. Each uses its own delegate type from
        /// IxdaRex, so a handler must match that type exactly.
        /// </summary>
        event IxdaRex.SelectionManager           RouteChangedEvent;
        event IxdaRex.ProcessDesigner            CollectionStatusEvent;
        event IxdaRex.ViewContext                SettingsChangedEvent;
        event IxdaRex.DialogSerializer           SessionPersistenceUpdated;
        event IxdaRex.TemplateConverter          SquadListUpdated;
        event IxdaRex.XmlFileFactory             SquadStartedRunning;
        event IxdaRex.WindowSettings             SummaryListUpdated;
        event IxdaRex.DialogManager              AggregationProcessStateChanged;

        /// <summary>
        /// Returns the progress object for the server-side aggregation process.
        /// AggregationProcessStateChanged reports when that process changes state.
        /// </summary>
        IProgressInfo GetAggregationProcessInfo();
        void ThrowTextException();

        // --- Session Persistence ---
        bool                           IsPersistenceInitialized();
        /// <summary>
        /// Loads a stored session by its session ID and returns a string. Callers pass that string
        /// to the collector lookups below.
        /// </summary>
        string                         LoadSession(string sessionID);

        // --- Collectors ---
        string                         CreateNewTrace(string targetDescription, IPAddress targetIP, 
                                             string targetHostname, string configurationID, TimeSpan traceInterval, string newSessionID, bool autoStart);
        /// <summary>
        /// Looks up a collector by the ID that CreateNewTrace or LoadPP2 returned.
        /// </summary>
        ICollector                     GetCollectorByID(string collectorID);
        /// <summary>
        /// Maps a session ID to the ID of the collector running it. Sessions and collectors are
        /// keyed separately.
        /// </summary>
        string                         GetCollectorIDBySessionID(string sessionID);

        /// <summary>
        /// Lets a caller check for a collector before calling GetCollectorByID or CloseCollector
        /// with that ID.
        /// </summary>
        bool                           ContainsCollectorKey(string collectorID);

        /// <summary>
        /// Answers a yes/no question only. Use CollectorCount when the number is needed.
        /// </summary>
        bool                           HasAnyCollectors();
        int                            CollectorCount();
        /// <summary>
        /// Closes one collector by its ID. CloseCollectors, in the settings group, closes every
        /// collector.
        /// </summary>
        void                           CloseCollector(string collectorID);
        /// <summary>
        /// Counts only the running collectors, so it can be lower than CollectorCount.
        /// </summary>
        int                            RunningCollectorCount();
        /// <summary>
        /// Returns the IDs of the collectors counted by RunningCollectorCount.
        /// </summary>
        string[]                       GetRunningCollectorsIDs();
        /// <summary>
        /// Pauses the running collectors instead of closing them, so their IDs stay valid.
        /// </summary>
        void                           PauseAllRunningCollectors();
        /// <summary>
        /// Returns a snapshot of session data for each collector.
        /// </summary>
        ICollectorSessionData[]        GetCollectorSessionData();

        /// <summary>
        /// Creates a progress object. Long operations such as LoadPP2 and SavePP2 can report
        /// through it.
        /// </summary>
        IProgressInfo                  CreateProgressInfo();
        /// <summary>
        /// Imports PP2 file bytes as a new collector and resolves to a string. numOfSamples limits
        /// how many samples are read, and importToDb chooses whether the import is written to
        /// storage.
        /// </summary>
        Task<string>                   LoadPP2(byte[] fileBytes, string machineInfo, string loaderID, int numOfSamples, bool importToDb, string newCollectorID, string targetDescription);
        /// <summary>
        /// Exports a collector as PP2 bytes. The machine, platform, OS, build and license details
        /// are passed in by the caller.
        /// </summary>
        Task<byte[]>                   SavePP2(string collectorID, string machineInfo, PcitureResolver platform, string os, string build, int numOfSamples, ILicense license);
        /// <summary>
        /// Writes CSV data to a caller-owned stream. By default it uses the narrow layout and the
        /// "u" date format, and when focusRange is null the range is not narrowed.
        /// </summary>
        void                           SaveCsv(string collectorID, System.IO.Stream csvDataStream, bool wideFormat = false, string dateFormat = "u", FunctionHelper focusRange = null);
        /// <summary>
        /// Closes the sessions whose persistence mode is AdHoc.
        /// </summary>
        void                           CloseAdHocsSessions();
        /// <summary>
        /// Deletes a stored session by its ID and returns a string.
        /// </summary>
        string                         DeleteSession(string sessionID);

        // --- Squads ---
        ISessionSnapshot[]             GetAllStoredSessions();
        /// <summary>
        /// Returns the same list as GetAllStoredSessions in a lighter form, for list views.
        /// </summary>
        ISessionSnapshot[]             GetAllStoredSessionsSlim();
        /// <summary>
        /// Returns every persisted squad, running or not.
        /// </summary>
        ISquad[]                       GetAllStoredSquads();
        /// <summary>
        /// Returns the squad that is currently running. ISquad.IsCurrentlyRunning marks objects
        /// that came from this call.
        /// </summary>
        ISquad                         GetRunningSquad();
        /// <summary>
        /// Counts one more load cycle against each ad-hoc session. deleteThreshold is the cycle
        /// count at which a session becomes due for deletion, which matches
        /// ISessionSnapshot.AdHocLoadCycles.
        /// </summary>
        void                           IncremementAdHocLoadCycles(int deleteThreshold);

        /// <summary>
        /// Starts a new squad with the given description. The returned object has IsNewlyCreated
        /// set.
        /// </summary>
        ISquad                         StartNewSquad(string description);
        /// <summary>
        /// Renames the running squad. It takes no GUID, unlike RenameOtherSquad.
        /// </summary>
        void                           RenameSquad(string description);
        /// <summary>
        /// Renames the squad with the given GUID. Use this for a squad that is not running.
        /// </summary>
        void                           RenameOtherSquad(string squadGuid, string description);
        /// <summary>
        /// Reports SquadNotFound or AlreadyOpen through the returned result instead of throwing.
        /// </summary>
        OpenSquadResult                OpenSquad(string squadGuid);
        /// <summary>
        /// Deletes a squad by its GUID.
        /// </summary>
        void                           DeleteSquad(string squadGuid);

        // --- Settings ---
        IMetaStuff                     GetSettingMetaUI(string metaUIType);
        /// <summary>
        /// Returns a new server configuration as meta settings. SaveMetaSettings stores it.
        /// </summary>
        MetaSettings                   GetNewServerConfig();
        /// <summary>
        /// Returns the meta UI description for a packet generator chosen by name.
        /// </summary>
        IMetaStuff                     GetPacketTypeMeta(string genName);
        /// <summary>
        /// Persists meta settings produced by GetNewServerConfig or GetSettingMetaUI.
        /// </summary>
        void                           SaveMetaSettings(MetaSettings settings);
        /// <summary>
        /// Returns every configuration. A collector needs one of these to run.
        /// </summary>
        IBaseConfiguration[]           GetConfigurations();
        /// <summary>
        /// Closes every collector. CloseCollector closes a single one.
        /// </summary>
        void                           CloseCollectors();
        /// <summary>
        /// Returns one configuration by its ID.
        /// </summary>
        IBaseConfiguration             GetConfiguration(string configID);
        /// <summary>
        /// Gives the configuration ID that CreateNewTrace uses when the caller has no specific one.
        /// </summary>
        string                         GetDefaultConfigID();
        /// <summary>
        /// Gives the trace interval that new traces use by default.
        /// </summary>
        TimeSpan                       GetDefaultTraceInterval();

        // --- Host Stats ---
        Task<IHostStatDef[]>           GetAllHostStatDefs();
        /// <summary>
        /// Returns the summary that covers all targets, the one with IsAllTargets set.
        /// </summary>
        ISummary                       GetAllTargetsSummary();
        /// <summary>
        /// Creates a summary with the given description.
        /// </summary>
        ISummary                       CreateNewSummary(string description);
        /// <summary>
        /// Creates a summary whose name the server chooses.
        /// </summary>
        ISummary                       CreateNewSummaryAutoNamed();
        /// <summary>
        /// Returns summary details without their events, which suits list display.
        /// </summary>
        List<ISummaryDetails>          GetAllSummaryDetails();
        /// <summary>
        /// Looks up a summary by its UniqueID.
        /// </summary>
        ISummary                       FindSummaryByUniqueID(string summaryUniqueID);
        /// <summary>
        /// Adds one host of one collector to a summary. The host is identified by the pair of
        /// collector ID and host ID.
        /// </summary>
        void                           AddHostToSummary(string summaryUniqueID, string collectorID, int hostID);
        /// <summary>
        /// Deletes one summary by its UniqueID.
        /// </summary>
        void                           DeleteSummary(string summaryUniqueID);
        /// <summary>
        /// Deletes every summary.
        /// </summary>
        void                           DeleteAllSummaries();
        /// <summary>
        /// Lets a caller check for stored sessions without fetching the list.
        /// </summary>
        bool                           HasStoredSessions();
    }

    /// <summary>
    /// Ways the client can reach the server.
    /// </summary>
    public enum ServerConnectionType
    {
        Local, Service, TCP
    }

    /// <summary>
    /// The values are fixed at 0, 1 and 2, so they stay the same if members are reordered.
    /// </summary>
    public enum UseWinPcap     
    {
        Never = 0, IfAvailable = 1, Always = 2
    }

    /// <summary>
    /// Outcomes of OpenSquad.
    /// </summary>
    public enum OpenSquadResultStatus
    {
        Success,
        SquadNotFound,
        AlreadyOpen
    }

    /// <summary>Remoting representation of a collector for which the client should start some corresponding
    /// asynchronous processing.
    /// Not used on Mac client - I will use IpcChannel for that.</summary>
    [Remoting.Contract(1)]
    public interface IRemoteCollector
    {
        /// <summary>Unique ID for this collector, created when the collector is instantiated</summary>
        [Remoting.Member(1)]
        string CollectorId { get; set; }

        /// <summary>DB ID for the target host for this collector (null if none exists)</summary>
        [Remoting.Member(2)]
        int TargetHostID { get; set; }

        /// <summary>ID of the ID that owns this collector, or null if the session has been deleted</summary>
        [Remoting.Member(3)]
        string SessionID { get; set; }

        /// <summary>ID of the configuration object this collector is using</summary>
        [Remoting.Member(4)]
        string ConfigurationID { get; set; }

        /// <summary>Original target string that was input to IxdaRex to create the collector</summary>
        [Remoting.Member(5)]
        string OriginalTarget { get; set; }
    }

    /// <summary>Information about the session persistence mode changing</summary>
    [Remoting.Contract(1)]
    public interface ISessionPersistenceModeChangedEventArgs
    {
        /// <summary>
        /// Member numbers identify fields on the wire. Keep them unique and do not reuse them.
        /// </summary>
        [Remoting.Member(1)]
        SessionPersistenceMode OldMode { get; set; }

        /// <summary>
        /// The mode in effect after the change.
        /// </summary>
        [Remoting.Member(2)]
        SessionPersistenceMode NewMode { get; set; }
    }
    
    /// <summary>Event args for trace interval changed</summary>
    [Remoting.Contract(1)]
    public interface ITraceIntervalChangedArgs
    {
        /// <summary>
        /// The new trace interval.
        /// </summary>
        [Remoting.Member(1)]
        TimeSpan Interval { get; set; }

        /// <summary>
        /// The collector whose interval changed.
        /// </summary>
        [Remoting.Member(2)]
        string CollectorID { get; set; }

    }
}
