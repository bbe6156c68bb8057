using System;
using System.ComponentModel.DataAnnotations;
using System.Net;
using Remoting;

namespace Seldevel.Persistence
{
    /// <summary>Status messages sent over the DialogSerializer event of IPingServer when the list
    /// of sessions has potentially changed.</summary>
    [Contract(1)]
    public enum SessionPersistenceUpdateType
    {
        /// <summary>
        /// The session's mode changed from ad hoc to persisted.
        /// </summary>
        NewSessionPersisted,  // user changed a session from ad-hoc to persist
        /// <summary>
        /// The session was deleted.
        /// </summary>
        SessionDeleted        // user deleted a session, passing taboo session ID for them to so do in future
    }

    /// <summary>Information about an update to the session persistence list</summary>
    [Contract(1)]
    public interface ISessionPersistenceUpdateArgs
    {
        /// <summary>
        /// The kind of change.
        /// </summary>
        [Member(1)]
        SessionPersistenceUpdateType UpdateType { get; set; }

        /// <summary>
        /// The session that changed.
        /// </summary>
        [Member(2)]
        string SessionID { get; set; }
    }

    /// <summary>
    /// Easily used to determine how session is set to persist.
    /// </summary>
    [Contract(1)]
    public enum SessionPersistenceMode
    {
        /// <summary>
        /// The values are fixed at 0, 1 and 2. The Display names are the text users see.
        /// </summary>
        [Display(Name="Kept")]
        PersistLocally = 0,
        /// <summary>
        /// These sessions count AdHocLoadCycles and are discarded.
        /// </summary>
        [Display(Name="Will Discard")]
        AdHoc          = 1,
        /// <summary>
        /// The session is kept in the cloud.
        /// </summary>
        [Display(Name="Kept in Cloud")]
        PersistInCloud = 2,
    }

    /// <summary>
    /// Summary of a stored session, suited to list views.
    /// </summary>
    [Contract(1)]
    public interface ISessionSnapshot
    {
        /// <summary>
        /// The key of the session.
        /// </summary>
        [Member(1)]
        string          SessionID           { get; set; }
        /// <summary>
        /// StartTime and EndTime bound the recorded data.
        /// </summary>
        [Member(2)]
        DateTime        StartTime           { get; set; }
        /// <summary>
        /// When the recorded data ends.
        /// </summary>
        [Member(3)]
        DateTime        EndTime             { get; set; }
        /// <summary>
        /// The description of the target.
        /// </summary>
        [Member(4)]
        string          TargetDescription   { get; set; }
        /// <summary>
        /// The IP address of the target.
        /// </summary>
        [Member(5)]
        IPAddress       TargetIP            { get; set; }
        /// <summary>
        /// How the session is kept.
        /// </summary>
        [Member(6)]
        SessionPersistenceMode PersistenceMode { get; set; }
        /// <summary>
        /// Incremented by IncremementAdHocLoadCycles and compared with its deleteThreshold.
        /// </summary>
        [Member(7)]
        int             AdHocLoadCycles     { get; set; }
        /// <summary>
        /// How many samples are stored.
        /// </summary>
        [Member(8)]
        int             SampleCount         { get; set; }
        /// <summary>
        /// The target string exactly as entered.
        /// </summary>
        [Member(9)]
        string          OriginalTarget      { get; set; }
        /// <summary>
        /// The state of the session.
        /// </summary>
        [Member(10)]
        SessionState State { get; set; }
        
        /// <summary>
        /// Has no Member number, so it is derived.
        /// </summary>
        string Alias { get; }

        /// <summary>
        /// The name and date used for display. Both have no Member number, so they are derived.
        /// </summary>
        string DisplayName { get; }
        string DisplayDate { get; }
    }

    /// <summary>
    /// Members have no explicit values. WillDelete has a Display name for the UI.
    /// </summary>
    [Contract(1)]
    public enum SessionState
    {
        Active,
        Pause,
        Archived,        
        [Display(Name="Will Delete")]
        WillDelete,
        Unknown
    }
}
