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

				bool isValidHeigth = Double.TryParse(Request.Query["height"], out double height);
				height = isValidHeigth ? height : 100;

				bool isValidWidth = Double.TryParse(Request.Query["width"], out double width);
				width = isValidWidth ? width : 550;


				NetMeasure.VisualSettings altSettingsFocused = null;
				if (!String.IsNullOrEmpty(Request.Query["altSettings"])) {
					altSettingsFocused = VisualSettingsSerializer.Deserialize(Request.Query["altSettings"]);
				}
				var imgDimensions = new NGraphics.Size(width, height);
				var image = WebServer.CreateNGraphicsCanvas(imgDimensions);
				var vm = WebServer.GetVMforCollector(startingAddresses);
				lock (vm)
				{
					var currentSetting = vm.SettingnodeList;
					var timeFrame = vm.TGetVisibleArea();
					var visTgvmCollection = vm.TgvmCollection;
					var visHostHistory = vm.ManagerFiStatistics;
					if (altSettingsFocused != null)
					{
						currentSetting = altSettingsFocused.SettingnodeList;
						visTgvmCollection = altSettingsFocused.TgvmCollection;
						visHostHistory = altSettingsFocused.ManagerFiStatistics;
					}

					visHostHistory.DefaultFocusPeriod = currentSetting.FocusPeriod;
					visHostHistory.GraphArea = currentSetting.FocusPeriod;

					if (visHostHistory.ModifyRegisty.TotalSeconds == 0)
					{
						visHostHistory.ModifyRegisty = TimeSpan.FromMinutes(10);
					}

					visHostHistory.UncheckGrid = timeFrame.End;
					visHostHistory.VmChangeSngOff = timeFrame.End;
					visHostHistory.UpdateFrequency = timeFrame.Start;

					var host = WebServer.GetHost(startingAddresses);
					var theHost = visTgvmCollection.FindByHost(host);
					if (theHost == null)
					{
						theHost = visTgvmCollection.MakeNew(host, vm.BRebuildDatabase);
					}

					theHost.Timeout = visHostHistory.ModifyRegisty;

					var m = new ForegroundRenderer(null, visTgvmCollection, currentSetting);




					if (WebServer.CreateNGraphicsCanvas == null) { throw new System.Exception("GetGraph Delegate is not set"); }
					m.OnCanvasSizeChanged(theHost, (ICanvas)image, new NGraphics.Size(width, height));

				}

				var memoryStream = new MemoryStream();
				image.GetImage().SaveAsPng(memoryStream);
				memoryStream.Position = 0;
				return Response.FromStream(memoryStream, "image/png");
			};
		}

	}
}
