/*
 * Event arguments giving the collector ID, host ID and IPAddress for a target-host change.
 */
using Remoting;
using System.Net;


namespace Seldevel.Controller {
	[Contract(1)]
	public interface ITargetHostChangedArgs {
		[Member(1)]
		string CollectorID { get; set; }
		[Member(2)]
		int HostID { get; set; }
		[Member(3)]
		System.Net.IPAddress IPAddress { get; set; }
	}
}
