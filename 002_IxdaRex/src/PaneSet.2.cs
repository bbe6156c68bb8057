using System;
using System.Runtime.ConstrainedExecution;
using System.Threading;
using System.Threading.Tasks;
using Seldevel.Controller;
using Microsoft;

namespace IxdaRex
{
	public static partial class PaneSet
	{
		/// <summary>
		/// Gets certain metrics from the server using a fixed timeout.
		/// </summary>
		/// <param name="server">The server to obtain metrics for.</param>
		/// <returns>A task wrapping the data requested, or a string containing a localized error message if a timeout occurred or an error occurred which prevented the data from being obtained.</returns>
		/// <param name="cancellation">Cancellation.</param>
		public static async Task<string> OrderAssistant(IPingServer server, CancellationToken cancellation)
		{
			try
			{
				// Runs the query under a five-second limit; a timeout or cancellation lands in the
				// OperationCanceledException branch and returns error text instead of throwing.
				return await PcitureSite.OrderAssistant(() =>
				{
					var collectorList = server.GetDatabaseIntegrity();
					// The integrity entries are joined into one string and then combined with a
					// format prefix.
					return AspectSet.OrderAssistant(PluginSet.OrderAssistant(128677), String.Join(PluginSet.OrderAssistant(2082), collectorList));
				}, TimeSpan.FromSeconds(5), cancellation);
			}
			catch (OperationCanceledException)
			{
				return PluginSet.OrderAssistant(127811);
			}
			catch (Exception ex)
			{
				// Any other failure is turned into text carrying the exception message, so callers
				// always get a string.
				return AspectSet.OrderAssistant(PluginSet.OrderAssistant(127928), ex.Message);
			}
		}
	}
}
