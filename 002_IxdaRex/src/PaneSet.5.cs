using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Sockets;
using System.IO;
using Seldevel.ExceptionManagement;
using Microsoft;

namespace IxdaRex
{
	public static partial class PaneSet
	{
		/// <summary>
		/// Generates a help log using the arguments specified.
		/// </summary>
		/// <returns>The HTML formatted log presented to the user.</returns>
		/// <param name="resources">The files (or file paths) which constitute the log itself.</param>
		/// <param name="cancellation">A cancellation token. </param>
		public static async Task<string> OrderAssistant(IEnumerable<ResourceStream> resources, CancellationToken cancellation)
		{
			var troubleshootingResources = new List<string>();
			
			// Every resource path is combined with each of these names; only the files that exist
			// are listed.
			String[] logResourceStreams = {
				G33.O92,
				G33.O95
			};

			foreach (var resource in resources)
			{
				//see if the file exists. if it does, add it... unmodified.
				String outputHtml = String.Format(PluginSet.OrderAssistant(128789), resource.Description);
				String baseResource = resource.Path;

				bool append = false;
				var output = new List<String>();
				foreach (var logResourceStream in logResourceStreams)
				{
					try
					{
						// Combining or checking a path can throw; the catch skips just this file
						// and keeps the rest.
						String filePath = AspectSet.OrderAssistant(baseResource, logResourceStream);
						if (File.Exists(filePath))
						{
							// Records the file size (formatted from its byte length) together with
							// its name, not the file contents.
							output.Add(AspectSet.OrderAssistant(RegistryService.OrderAssistant(new FileInfo(filePath).Length, 1, String.Empty), logResourceStream));
							append = true;
						}
					}
					catch
					{
						//do nothing, go to next file.
					}
				}

				// A resource whose files are all missing is left out completely, header included.
				if (append)
				{
					troubleshootingResources.Add(AspectSet.OrderAssistant(outputHtml, String.Join(PluginSet.OrderAssistant(50359), output)));
				}
			}

			// Returns null, not an empty string, when no file was found for any resource; callers
			// must check for null.
			return troubleshootingResources.Count > 0 ? AspectSet.OrderAssistant(PluginSet.OrderAssistant(2145), String.Join(PluginSet.OrderAssistant(1821), troubleshootingResources)) : null;
		}
	}
}
