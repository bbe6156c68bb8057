/*
 * Data object for ICollectorSessionData that pairs a collector ID string with a session ID string.
 */
using Remoting;

namespace Seldevel.Controller
{
	[ConstructClass( ConstructType.All )]
	public class CollectorSessionData : ICollectorSessionData
	{
		public CollectorSessionData()
		{
		}

		public string CollectorID { get; set; }

		public string SessionID { get; set; }
	}
}
