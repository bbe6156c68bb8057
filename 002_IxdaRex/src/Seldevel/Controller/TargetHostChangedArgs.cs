/*
 * Carries a collector ID, host number and IP address as settable properties, built through a
 * parameterless constructor.
 */
using Remoting;
using System.Net;

namespace Seldevel.Controller
{
	[ConstructClass(ConstructType.All)]
	public class TargetHostChangedArgs : ITargetHostChangedArgs
	{
		public TargetHostChangedArgs ()
		{
		}

		public string CollectorID {get; set;}
		public int HostID {get; set;}
		public IPAddress IPAddress {get; set;}
	}
}
