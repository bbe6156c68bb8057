/*
 * Plain settable carrier naming a session by string id and the kind of persistence update, tagged
 * ConstructClass(ConstructType.All) from Remoting.
 */
using Remoting;

namespace Seldevel.Persistence
{
	[ConstructClass(ConstructType.All)]
	public class SessionPersistenceUpdateArgs : ISessionPersistenceUpdateArgs
	{
		public SessionPersistenceUpdateArgs ()
		{
		}

		public string SessionID { get; set; }

		public SessionPersistenceUpdateType UpdateType { get; set; }
	}
}
