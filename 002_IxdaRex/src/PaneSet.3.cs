using System;
using Seldevel.Licensing;
namespace IxdaRex
{
	public static partial class PaneSet
	{
		/// <summary>
		/// Gets debug information from the licensing service.
		/// </summary>
		/// <returns>A task wrapping the information provided, or a string containing a localized error message if a timeout occurred or an error occurred which prevented the data from being obtained.</returns>
		/// <param name="actionArguments">ILicense services.</param>
		/// <param name="cancellation">Cancellation.</param>
		public static async System.Threading.Tasks.Task<string[]> OrderAssistant(ILicenseService actionArguments, System.Threading.CancellationToken cancellation)
		{
			try
			{
				// Debug info gets a shorter 2.5 second limit; on failure the result is still an
				// array, holding one error string.
				return await PcitureSite.OrderAssistant(() =>
					actionArguments.GetDebugInfo(true, true), TimeSpan.FromSeconds(2.5), cancellation);
			}
			catch (OperationCanceledException)
			{
				return new[] { PluginSet.OrderAssistant(128029) };
			}
			catch (Exception ex)
			{
				// Keeps the return type: the error message is wrapped in a one-element array.
				return new[] { AspectSet.OrderAssistant(PluginSet.OrderAssistant(128136), ex.Message) };
			}
		}
	}
}
