using System;
using System.Threading;
using System.Threading.Tasks;
using Seldevel.Controller;
using Microsoft;

namespace IxdaRex
{
	public static partial class PaneSet
	{
		/// <summary>
		/// Gets the collector counts from the server using a fixed timeout.
		/// </summary>
		/// <returns>A task wrapping the data requested, or a string containing a localized error message if a timeout occurred or an error occurred which prevented the data from being obtained.</returns>
		/// <param name="server">The server to use.</param>
		/// <param name="cancellation">Cancellation.</param>
		public static async Task<string> ProcessNetwork(IPingServer server, CancellationToken cancellation)
		{
			try
			{
				return await PcitureSite.OrderAssistant(() =>
				{
					// Both counts are read inside the same timed call, so the 2.5 second limit
					// covers the two calls together.
					var serverCount = server.CollectorCount();
					var runningServers = server.RunningCollectorCount();
					return String.Format(PluginSet.OrderAssistant(128706), serverCount, runningServers);
				}, TimeSpan.FromSeconds(2.5), cancellation);
			}
			catch (OperationCanceledException)
			{
				// Timeout or cancellation gives a fixed message rather than partial counts.
				return PluginSet.OrderAssistant(128225);
			}
			catch (Exception ex)
			{
				return AspectSet.OrderAssistant(PluginSet.OrderAssistant(128334), ex.Message);
			}
		}
	}
}
