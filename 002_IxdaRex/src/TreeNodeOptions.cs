using Remoting;
using Seldevel.ExceptionManagement;
using System;

namespace IxdaRex
{
	/// <summary>
	/// Provides subscription to exceptions reported by the remote side.
	/// </summary>
	[ConstructClass(ConstructType.Client)]
	public sealed class TreeNodeOptions: Remotable, IBoundaryExceptionService
	{
		public TreeNodeOptions(String useCase, IClientTransport clientTransport) : base(useCase, clientTransport)
		{
		}

		/// <summary>
		/// Raised when an exception is encountered that cannot be attributed
		/// to any particular collector.
		/// </summary>
		public event BitmapType			StrandedServerException
		{
			// The event name carries a trailing NUL; subscribe and unsubscribe must pass the exact
			// same string or removal won't match.
			add { base.SubscribeEvent(value, "CorePlugin\0"); }
			remove { base.UnsubscribeEvent(value, "CorePlugin\0"); }
		}
	}
}
