/*
 * Serves a PNG chart for a collector over HTTP: the GET handler reads addresses, width and height
 * from the query string, draws onto a canvas supplied by WebServer, and streams the result back.
 * While holding a lock on the collector's view model, it copies the focus period and data time
 * span into the history settings, finds or creates the host's view model, and has a RegistryTree
 * render that host onto the canvas.
 */
using System;
using Nancy;
using System.IO;
using Nancy.Helpers;
using NGraphics;
using System.Threading;

namespace WebInterface.Modules
{
	/// <summary>
	/// Modules are kind of like WebForms and each contains parameters that trigger certain actions
	/// This one serves to send an image back
	/// </summary>
	public class GetImageModule : NancyModule
	{
		public GetImageModule() : base("/")
		{

			Get["/get_image"] = parameters =>
			{
				string startingAddresses = Request.Query["addresses"];
				string[] addresses = startingAddresses.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);

				// A missing or non-numeric height falls back to 100, and a missing or non-numeric
				// width falls back to 550.
				bool isValidHeigth = Double.TryParse(Request.Query["height"], out double height);
				height = isValidHeigth ? height : 100;

				bool isValidWidth = Double.TryParse(Request.Query["width"], out double width);
				width = isValidWidth ? width : 550;


				var imgDimensions = new NGraphics.Size(width, height);
				var image = WebServer.CreateNGraphicsCanvas(imgDimensions);
				var vm = WebServer.GetVMforCollector(startingAddresses);
				// Locking the shared view model stops concurrent requests for the same collector
				// from changing its history settings mid-render.
				lock (vm)
				{
					var currentSetting = vm.dhf;
					var timeFrame = vm.GetDataTemporals();
					var visTgvmCollection = vm.TgvmCollection;
					var visHostHistory = vm.dhi;

					visHostHistory.DefaultFocusPeriod = currentSetting.FocusPeriod;
					visHostHistory.FocusPeriod = currentSetting.FocusPeriod;

					// A zero custom period is replaced with ten minutes, and that period then
					// becomes the host's view period.
					if (visHostHistory.CustomPeriod.TotalSeconds == 0)
					{
						visHostHistory.CustomPeriod = TimeSpan.FromMinutes(10);
					}

					visHostHistory.LatestSampleTime = timeFrame.End;
					visHostHistory.FocusEnd = timeFrame.End;
					visHostHistory.FirstSampleTime = timeFrame.Start;

					var host = WebServer.GetHost(startingAddresses);
					var theHost = visTgvmCollection.GetViewModel(host);
					if (theHost == null)
					{
						theHost = visTgvmCollection.GetOrCreateViewModel(host, vm.CollectorId);
					}

					theHost.ViewPeriod = visHostHistory.CustomPeriod;

					var m = new IxdaRex.RegistryTree(vm.TraceGraphViewModel, visTgvmCollection, currentSetting);




					if (WebServer.CreateNGraphicsCanvas == null) { throw new System.Exception("GetGraph Delegate is not set"); }
					m.FormatStub(theHost, (ICanvas)image, new NGraphics.Size(width, height));

				}

				var memoryStream = new MemoryStream();
				image.GetImage().SaveAsPng(memoryStream);
				// Rewinding to the start lets the response read the PNG from its first byte.
				memoryStream.Position = 0;
				return Response.FromStream(memoryStream, "image/png");
			};
		}

	}
}
