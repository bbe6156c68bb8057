using System;
using System.ComponentModel.DataAnnotations;
using Remoting;

namespace Seldevel.Persistence
{
    /// <summary>
    /// Dataclass for persisted squads
    /// </summary>
    [Contract(1)]
    public interface ISquad
    {
        /// <summary>
        /// The database key of the squad.
        /// </summary>
        [Member(1)]
        int             DbId                { get; set; }
        /// <summary>
        /// The GUID that the IPingServer squad methods take as a string.
        /// </summary>
        [Member(2)]
        Guid            Guid                { get; set; }
        /// <summary>
        /// When the squad was created.
        /// </summary>
        [Member(3)]
        DateTime        CreatedTimestamp    { get; set; }
        /// <summary>
        /// The squad's description, which RenameSquad and RenameOtherSquad change.
        /// </summary>
        [Member(4)]
        string          Description         { get; set; }
        /// <summary>
        /// Member(5) sits above the summary comment but still applies to IsCurrentlyRunning.
        /// </summary>
        [Member(5)]
        /// <summary>
        /// If this object was returned from GetRunningSquad().
        /// </summary>
        bool            IsCurrentlyRunning  { get; set; }
        /// <summary>
        /// Member(6) applies to IsNewlyCreated, the property below the comment.
        /// </summary>
        [Member(6)]

        /// <summary>
        /// Occurs when we've started a squad by calling IPingServer.StartNewSquad.
        /// </summary>
        bool            IsNewlyCreated      { get; set; }
        
        /// <summary>
        /// Has no Member number, so it is computed and not sent as a field.
        /// </summary>
        bool HasDefaultDescription { get; }
    }
}
