/*
 * Dynamic DNS on/off setting tagged with Remoting Contract 1; Off is 0 and Auto is 1.
 */
using Remoting; 

namespace Seldevel.Controller
{
	[Contract( 1 )]
	public enum DynamicDnsMode
	{
		Off,
		Auto,
	}
}
