/*
 * Holds a session's previous and new DynamicDnsMode as settable properties, with a parameterless
 * constructor.
 */
using Remoting;

namespace Seldevel.Controller
{
	[ConstructClass(ConstructType.All)]
	public class SessionDynamicDnsModeChangedEventArgs : ISessionDynamicDnsModeChangedEventArgs
	{
		public SessionDynamicDnsModeChangedEventArgs ()
		{
		}

		public DynamicDnsMode OldMode {get; set;}
		public DynamicDnsMode NewMode {get; set;}
	}
}
