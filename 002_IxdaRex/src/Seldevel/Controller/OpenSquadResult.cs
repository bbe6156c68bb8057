/*
 * Data object for IOpenSquadResult that carries a single OpenSquadResultStatus value in Status.
 */
using Remoting;
using Seldevel.Controller;

namespace Seldevel.Controller
{
	[ConstructClass( ConstructType.All )]
	public class OpenSquadResult : IOpenSquadResult
	{
		public OpenSquadResult()
		{
		}

		public OpenSquadResultStatus Status { get; set; }
	}
}
