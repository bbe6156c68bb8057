/*
 * Plain record for one summary row, tying a session string id and a host id to a summary and a
 * squad by their integer DbIds.
 */
using Remoting;

namespace Seldevel.Persistence
{
	[ConstructClass(ConstructType.All)]
	public class SquadSummaryEntry : ISquadSummaryEntry
	{
        public int DbId { get; set; }

        public int SummaryDbId { get; set; }

        public int SquadDbId { get; set; }

        public string SessionID { get; set; }

        public int HostID { get; set; }
    }
}
