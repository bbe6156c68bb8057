using MetaUI;
using Remoting;

namespace Seldevel.Persistence
{
    /// <summary>
    /// Dataclass noting a squad item is associated to a collector state for that host.
    /// 
    /// (Seperate table, but mostly for remoting because Model uses remoting to fetch aggregation sessions.)
    /// </summary>
    [Contract(1)]
    public interface ISquadSession
    {
        /// <summary>
        /// The database key of this row.
        /// </summary>
        [Member(1)]
        int         DbId                { get; set; }
        /// <summary>
        /// The session tracked by this row.
        /// </summary>
        [Member(2)]
        string      SessionID           { get; set; }
        /// <summary>
        /// The squad this row belongs to, by the squad's DbId.
        /// </summary>
        [Member(3)]
        int         SquadDbId           { get; set; }
        /// <summary>
        /// The configuration the session uses.
        /// </summary>
        [Member(4)]
        string      ConfigID            { get; set; }
        /// <summary>
        /// An int here, while IPingServer uses a TimeSpan for trace intervals. The unit is not
        /// stated.
        /// </summary>
        [Member(5)]
        int         TraceInterval       { get; set; }
        /// <summary>use of the TimeInfo.RunningState enumerations</summary>
        [Member(6)]
        int         RunningState        { get; set; }
    }
}
