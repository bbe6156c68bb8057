/*
 * Declares a summary persisted within a squad, keyed by its own row ID and Guid and tied to its
 * squad through SquadDbId.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Remoting;

namespace Seldevel.Persistence
{
    /// <summary>
    /// Dataclass for persisted summaries that are in a squad.
    /// </summary>
    [Contract(1)]
    public interface ISquadSummary
    {
        int                DbId           { get; set; }
        bool               IsAllTargets   { get; set; }
        Guid               Guid           { get; set; }
        int                SquadDbId      { get; set; }
        string             Description    { get; set; }
        
        /// <summary>
        /// Each entry carries SummaryDbId, SquadDbId, a session ID and a host ID.
        /// </summary>
        List<ISquadSummaryEntry>  Entries        { get; set; }
    }
}
