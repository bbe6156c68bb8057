/*
 * Loads a file while a sheet with a progress bar and a single cancel button covers the window, and
 * returns the collector the load produced. The load and the sheet's response race, and whichever
 * finishes first decides whether the call throws OperationCanceledException or ends the sheet and
 * looks the collector up by ID.
 */
using System;
using AppKit;
using LocalizationResources;
using System.Threading.Tasks;
using System.Threading;
using Foundation;
using System.IO;
using Seldevel.Controller;

namespace IxdaRex
{
	public static class SelectionService
	{
		#region Public Static Methods

		public static async Task<ICollector> IncreaseConfig(NSWindow window, string path)
		{
			var openTask = new TaskCompletionSource<nint>();
			var progressView = new ProcessQueue();
			var alert = NSAlert.WithMessage(ComponentEditor.AppDisplayName, Strings.PP2FileLoadingCancelButton, null, null, Strings.PP2FileLoading);
			alert.AccessoryView = progressView;
			alert.ShowsSuppressionButton = false;
			alert.AlertStyle = NSAlertStyle.Informational;
			alert.BeginSheetForResponse(window, result => openTask.TrySetResult(result));
			var cancellationTokenSource = new CancellationTokenSource ();
			var fileBites = File.ReadAllBytes (path);
			// In free mode the load gets ActionFactory.ProcessTextFile() and 1000; otherwise it
			// gets an empty string and -1.
			var freeModeHackyBit = ComponentEditor.CurrentLicense.IsFreeMode() ? ActionFactory.ProcessTextFile() : String.Empty;
			var freeModeMaxEnt = ComponentEditor.CurrentLicense.IsFreeMode() ? 1000 : -1;
			var progressInfo = ComponentEditor.PingServer.CreateProgressInfo();
			progressInfo.ProgressChanged += args => progressView.IncreaseConfig(args.ProgressPercent);
			var loadTask = ComponentEditor.PingServer.LoadPP2(fileBites, freeModeHackyBit, progressInfo.LoaderID, freeModeMaxEnt, false, null, MethodEditor.managerMap);
			var task = await Task.WhenAny(openTask.Task, loadTask);
			if (task == openTask.Task)
			{
				cancellationTokenSource.Cancel ();
				throw new OperationCanceledException();
			}
			else
			{
				// The sheet is ended here only on success; on the cancel path the button press has
				// already dismissed it.
				window.EndSheet(alert.Window);
				var collectorId = await loadTask;
				var collector = ComponentEditor.PingServer.GetCollectorByID (collectorId);
				return collector; 
			}
			
		}

		#endregion
	}
}
