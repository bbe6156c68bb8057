/*
 * Client proxy for IBoundaryExceptionService whose StrandedServerException event is routed through
 * base subscribe and unsubscribe calls, both using the same event name string.
 */
using Seldevel.ExceptionManagement;
namespace IxdaRex
{
	using Remoting;
	[ConstructClass(ConstructType.Client)]
	public sealed class NetworkStack : Remotable,IBoundaryExceptionService
	{
		public NetworkStack(string serviceName,IClientTransport clientTransport):base(serviceName,clientTransport)
		{}
		
		public event SolutionStack StrandedServerException
		{
			add
			{
				base.SubscribeEvent(value, "StrandedServerException");
			}
			remove
			{
				base.UnsubscribeEvent(value, "StrandedServerException");
			}
		}
	}
}                    
