/*
 * Event arguments carrying the previous and new DynamicDnsMode, each tagged with a Member number.
 */
using Remoting; 

namespace Seldevel.Controller
{
	[Contract( 1 )]
	public interface ISessionDynamicDnsModeChangedEventArgs
	{
		[Member( 1 )]
		DynamicDnsMode OldMode { get; set; }
		[Member( 2 )]
		DynamicDnsMode NewMode { get; set; }
	}
}
