/*
 * Loads a file's bytes through PingServer while a sheet with a progress bar and a cancel button is
 * shown on the parent window. The load task is raced against the sheet's completion. If the sheet
 * finishes first, the method throws OperationCanceledException. Otherwise it ends the sheet and
 * returns the collector looked up by the ID the load produced.
 */
using System;
using System.Threading.Tasks;
using Seldevel.Controller;
using Seldevel.Model;
using AppKit;

namespace IxdaRex
{
	public static class TemplateResolver
	{
		public static async Task<ICollector> ReplaceRegistry(NSWindow parentWindow, string path)
		{
			var tcs = new TaskCompletionSource<nint>();
			Task<nint> userCancelledLoadingTask = tcs.Task;
			var loadingView = new ProcessFactory();
			NSAlert alert = NSAlert.WithMessage(ComponentEditor.AppDisplayName, LocalizationResources.Strings.PP2FileLoadingCancelButton, null, null, LocalizationResources.Strings.PP2FileLoading);
			alert.AccessoryView = loadingView;
			alert.ShowsSuppressionButton = false;
			alert.AlertStyle = NSAlertStyle.Informational;
			// The callback runs when the user presses the only button or when EndSheet is called.
			// TrySetResult keeps the later EndSheet call from throwing after the load has won.
			alert.BeginSheetForResponse(parentWindow, delegate (nint result)
			{
				var resultSet = tcs.TrySetResult(result);
			});
			var cancel = new System.Threading.CancellationTokenSource();
			var pp2 = System.IO.File.ReadAllBytes(path);
			// In free mode a token from IconToken and a 1000-minute limit are passed. Otherwise
			// the token is empty and the limit is -1.
			var freeModeLoadingToken = ComponentEditor.CurrentLicense.IsFreeMode() ? IconToken.ReduceProject() : string.Empty;
			var maxFreeMinutes = ComponentEditor.CurrentLicense.IsFreeMode() ? 1000 : -1;
			var info = ComponentEditor.PingServer.CreateProgressInfo();
			info.ProgressChanged += delegate (IProgressChangedEventArgs args)
			{
				// Progress events update the bar, and the bar's setter moves the change onto the
				// main thread.
				loadingView.ReplaceRegistry(args.ProgressPercent);
			};
			Task<string> loadPP2Task = ComponentEditor.PingServer.LoadPP2(pp2, freeModeLoadingToken, info.LoaderID, maxFreeMinutes, false, null, ContextCollection.addressHandle);

			var tasks = new Task[] { userCancelledLoadingTask, loadPP2Task };
			var loadingOrUserCancelledTask = await Task.WhenAny(tasks);
			if (loadingOrUserCancelledTask == userCancelledLoadingTask)
			{
				cancel.Cancel();
				throw new OperationCanceledException();
			}

			// The sheet is ended before the load task is awaited, so a load that failed still
			// closes the sheet before its exception is rethrown.
			parentWindow.EndSheet(alert.Window);

			var collectorID = await loadPP2Task;
			var collector = ComponentEditor.PingServer.GetCollectorByID(collectorID);
			return collector;
		}
	}
}
