/*
 * Plain settable record tying a session, by string id, to a squad through SquadDbId, with no logic
 * or checks of its own.
 */
using Remoting;

namespace Seldevel.Persistence
{
	[ConstructClass(ConstructType.All)]
	public class SquadSession : ISquadSession 
	{
		public int DbId { get; set; }

		public string SessionID { get; set; }

		public int SquadDbId { get; set; }

		public string ConfigID { get; set; }

		public int TraceInterval { get; set; }

		public int RunningState { get; set; }
	}
}
