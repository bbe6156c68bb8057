/*
 * Remotable data object for IAggregationProcessState that holds one Started flag.
 */
using Remoting;

namespace Seldevel.Controller
{
	[ConstructClass( ConstructType.All )]
	public class AggregationProcessState : IAggregationProcessState
	{
		public AggregationProcessState()
		{
		}

		public bool Started { get; set; }
	}
}
