using Remoting;

namespace Seldevel.Controller
{
	[ConstructClass( ConstructType.Transportable )]
	public class AggregationProcessState : IAggregationProcessState
	{
		public AggregationProcessState()
		{
		}

		public bool Started { get; set; }
	}
}
