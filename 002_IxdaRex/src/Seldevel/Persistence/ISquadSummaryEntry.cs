using System.ComponentModel.DataAnnotations;
using Remoting;

namespace Seldevel.Persistence
{
    /// <summary>
    /// Dataclass noting a squad item is associate to a collector state for that host.
    /// 
    /// (Need seperate table, but mostly for remoting because Model uses remoting to fetch aggregation sessions.)
    /// </summary>
    [Contract(1)]
    public interface ISquadSummaryEntry
    {
        /// <summary>
        /// These properties have no Member numbers.
        /// </summary>
        int             DbId     { get; set; }
        /// <summary>
        /// The DbId of the summary this entry belongs to.
        /// </summary>
        int             SummaryDbId { get; set; }
        /// <summary>
        /// The DbId of the squad.
        /// </summary>
        int             SquadDbId   { get; set; }
        /// <summary>
        /// The session that owns the host.
        /// </summary>
        string          SessionID   { get; set; }
        /// <summary>
        /// The host within that session.
        /// </summary>
        int             HostID      { get; set; }
    }
}
