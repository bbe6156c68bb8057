/*
 * Server-side remotable service, registered under a fixed identifier with a true flag, that marks
 * each reported ExceptionBundle as a service boundary exception and then raises
 * StrandedServerException with it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IxdaRex;
using Remoting;
using Seldevel.ExceptionManagement;

namespace IxdaRex
{
	public sealed class ControlInfo : RemotableService, IBoundaryExceptionService
	{
		public ControlInfo (IServerTransport iServerTransport) : base (iServerTransport, "04c434f8-3ae8-402d-b3d5-47ee3e57c242", true)
		{
		}

		public event SelectionHelper StrandedServerException;

		public void NotifyExceptionOccured(ExceptionBundle exceptionBundle)
		{
			exceptionBundle.WasServiceBoundaryException = true;

			StrandedServerException(exceptionBundle);
		}
	}
}
