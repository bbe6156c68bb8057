/*
 * Client-side remotable proxy for the boundary exception service; it stores no handlers itself, as
 * adding or removing a StrandedServerException handler goes through SubscribeEvent or
 * UnsubscribeEvent under one fixed event identifier.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IxdaRex;
using Remoting;
using Seldevel.ExceptionManagement;

namespace IxdaRex
{
	[ConstructClass (ConstructType.Client)]
	public sealed class IconInfo : Remotable, IBoundaryExceptionService
	{
		public IconInfo (string id, IClientTransport iClientTransport) : base (id, iClientTransport)
		{
		}

		public event SelectionHelper StrandedServerException
		{
			add { SubscribeEvent(value, "bea867e0-ddd2-4b7a-bc19-b8c53959b054"); }
			remove { UnsubscribeEvent(value, "bea867e0-ddd2-4b7a-bc19-b8c53959b054"); }
		}
	}
}
