/*
 * Shows a dialog for an exception bundle and, once the user asks to send, collects diagnostics and
 * sends them with attachments. The Exception overload turns the exception into a bundle through
 * DriveProvider.etr and swallows OperationCanceledException. The bundle overload loops on the
 * dialog until the name and email are filled in. It stores those values in the platform settings,
 * then builds text lines and attachments. A cancellation check after each step ends the method
 * early if the progress token is cancelled. Sending races the progress dialog's button, and a
 * result that is not null goes to DiskQueue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using LocalizationResources;
using Newtonsoft.Json;
using Seldevel.ExceptionManagement;

namespace IxdaRex
{
	public static class BitmapEditor
	{
		public static async Task ReplaceRegistry (Exception exception)
		{
			try
			{
				await ReplaceRegistry (DriveProvider.etr (exception));
			}
			catch (OperationCanceledException)
			{
			}
		}

		public static async Task ReplaceRegistry (ExceptionBundle bundle)
		{
			//Set up the UI
			var detailsView = new DeploymentConverter (bundle);

			var dialog = new TemplateDictionary<Action> (null, detailsView, string.Empty);

			while (true) {
				// The dialog offers three buttons: cancel, one that runs
				// DeviceSite.ReplaceRegistry with the bundle as indented JSON, and a send-now
				// entry whose action is null.
				var action = await dialog.ReplaceRegistry (
					          LocalizationResources.Strings.DialogCancelButton, false,
					          ConfigEditor<Action>.ReplaceRegistry (
						          ContextTree.ReplaceRegistry (91973), () => DeviceSite.ReplaceRegistry (bundle.ToJson (Formatting.Indented))),
					          ConfigEditor<Action>.ReplaceRegistry (
						          LocalizationResources.Strings.SupportTicketDialogSendNow,
						          null));

				// A non-null action is run and the dialog is shown again. A null result, which the
				// send-now entry gives, falls through to validation and sending.
				if (action != null) {
					action ();
					continue;
				}

				detailsView.ReplaceRegistry ();

				var name = detailsView.BoxDetailsContact.NameField.StringValue;
				// An empty or whitespace-only name reports the error against that field and shows
				// the dialog again, so nothing is sent.
				if (string.IsNullOrWhiteSpace (name)) {
					ToolbarToken.ReplaceRegistry (LocalizationResources.Strings.SupportTicketDialogNameRequired,
						detailsView.BoxDetailsContact.NameField);
					continue;
				}

				var email = detailsView.BoxDetailsContact.EmailField.StringValue;
				if (string.IsNullOrWhiteSpace (email)) {
					ToolbarToken.ReplaceRegistry (LocalizationResources.Strings.SupportTicketDialogEmailRequired,
						detailsView.BoxDetailsContact.EmailField);
					continue;
				}

				var details = detailsView.BoxDetailsContact.ErrorDetailsField.StringValue;

				// The screenshot checkbox is only read when the bundle carries a screenshot.
				if (bundle.Screenshot != null)
					DatabaseResolver.PlatformSettings.SupportTicketSendImage = detailsView.BoxScreenshot.SendScreenshotCheckbox.State == NSCellStateValue.On;

				//Remember Defaults
				if (DatabaseResolver.PlatformSettings != null) {
					DatabaseResolver.PlatformSettings.SupportTicketEmail = email;
					DatabaseResolver.PlatformSettings.SupportTicketName = name;
					DatabaseResolver.ListFile();
				}

				// Cancelling the progress token closes the main dialog through ExitOptions. Every
				// ThrowIfCancellationRequested below also sees it.
				var progress = OutlineDictionary.ReplaceRegistry (true, LocalizationResources.Strings.SupportTicketDialogSending, ResourceDictionary.addressHandle);
				var token = progress.ReplaceRegistry.Token;
				token.Register (() => dialog.ExitOptions ());

				//Prepare the text
				var systemState = bundle.SystemState ?? new List<string> ();

				// Each source of state is wrapped in its own try, so a failing source only drops
				// its own lines and the others still run.
				try {
					if (DatabaseResolver.LicenseService != null)
						systemState.AddRange (await NetworkOptions.ReplaceRegistry (DatabaseResolver.LicenseService, token));
				} catch {
					// Ignore
				}
				token.ThrowIfCancellationRequested ();

				try {
					if (DatabaseResolver.PingServer != null)
						systemState.Add (await NetworkOptions.JoinNode (DatabaseResolver.PingServer, token));
				} catch {
					// Ignore
				}
				token.ThrowIfCancellationRequested ();

				try {
					// The same log file name is looked up under both
					// ViewDesigner.ReplaceRegistry(false) and (true), and also under the custom
					// data folder if there is one.
					var logFiles = new List<NetworkOptions.MethodFactory> ();
					logFiles.Add (new NetworkOptions.MethodFactory {
						Description = ContextTree.ReplaceRegistry (92008),
						Path = Path.Combine (ViewDesigner.ReplaceRegistry (false), ContextTree.ReplaceRegistry (92027))
					});
					logFiles.Add (new NetworkOptions.MethodFactory {
						Description = ContextTree.ReplaceRegistry (15272),
						Path = Path.Combine (ViewDesigner.ReplaceRegistry (true), ContextTree.ReplaceRegistry (92027))
					});
					try {
						var customDataFolder = DatabaseResolver.PingServer.GetCustomDataFolder ();
						if (!string.IsNullOrEmpty (customDataFolder))
							logFiles.Add (new NetworkOptions.MethodFactory {
								Description = ContextTree.ReplaceRegistry (92058),
								Path = Path.Combine (customDataFolder, ContextTree.ReplaceRegistry (92027))
							});
					} catch {
					}

					var logText = await NetworkOptions.ReplaceRegistry (logFiles, token);
					if (!string.IsNullOrEmpty (logText))
						systemState.Add (logText);
				} catch {
				}
				token.ThrowIfCancellationRequested ();

				// Unlike the other steps, a failure here is recorded as a line holding the
				// exception message instead of being ignored.
				try {
					var dataFolder = DatabaseResolver.PingServer.GetCustomDataFolder ();
					if (!string.IsNullOrEmpty (dataFolder))
						systemState.Add (string.Format (ContextTree.ReplaceRegistry (92083), dataFolder));
				} catch (Exception ex) {
					systemState.Add (string.Format (ContextTree.ReplaceRegistry (92126), ex.Message));
				}
				token.ThrowIfCancellationRequested ();

				try {
					if (DatabaseResolver.PingServer != null) {
						var serverInfo = await NetworkOptions.ReplaceRegistry (DatabaseResolver.PingServer, token);
						if (!string.IsNullOrEmpty (serverInfo))
							systemState.Add (serverInfo);
					}
				} catch {
				}
				token.ThrowIfCancellationRequested ();

				try {
					systemState.Add (string.Format (ContextTree.ReplaceRegistry (92185), DatabaseOptions.IsServiceInstalled, DatabaseResolver.ConnectedToService));
				} catch {
				}
				token.ThrowIfCancellationRequested ();

				// The platform and ExitOptions line goes first, and the collected system state
				// follows it in order.
				var lines = new [] {
					TextFileScope.ReplaceRegistry (ContextTree.ReplaceRegistry (92262), Process.ReplaceRegistry.Platform, ContextTree.ReplaceRegistry (92287), Process.ReplaceRegistry.ExitOptions)
				}.Concat(systemState);

				var textLines = lines.ToList ();
				// Every line, the first one included, is passed through PrefixLine.
				textLines = textLines.Select (PrefixLine).ToList ();

				//Prepare the attachments
				var attachments = new List<ToolboxSerializer.SelectionScope> ();

				//Screenshot
				if (bundle.Screenshot != null)
					attachments.Add (new ToolboxSerializer.SelectionScope (bundle.Screenshot, ContextTree.ReplaceRegistry (92308), MenuProvider.ReplaceRegistry (bundle.Id, ContextTree.ReplaceRegistry (92329))));

				// The bundle's zip is attached every time, whether or not a screenshot exists.
				attachments.Add (new ToolboxSerializer.SelectionScope(bundle.ToZip (), ContextTree.ReplaceRegistry (92338), ContextTree.ReplaceRegistry (92338)));

				// The four user log entries and the four system log entries name the same files,
				// and they differ only in the false or true flag given to ViewDesigner.
				var userLogs
					= new[] {
						new AssistantStack (string.Format (ContextTree.ReplaceRegistry (92379), DriveProvider.addressHandle), Path.Combine (ViewDesigner.JoinNode (false), DriveProvider.addressHandle)),
						new AssistantStack (string.Format (ContextTree.ReplaceRegistry (92379), ContextTree.ReplaceRegistry (84642)), Path.Combine (ViewDesigner.ReplaceRegistry (false), ContextTree.ReplaceRegistry (84642))),
						new AssistantStack (string.Format (ContextTree.ReplaceRegistry (92379), ContextTree.ReplaceRegistry (84683)), Path.Combine (ViewDesigner.ReplaceRegistry (false), ContextTree.ReplaceRegistry (84683))),
						new AssistantStack (string.Format (ContextTree.ReplaceRegistry (92379), ContextTree.ReplaceRegistry (22)), Path.Combine (ViewDesigner.JoinNode (false), ContextTree.ReplaceRegistry (22)))
					};
				var systemLogs = new[] {
					new AssistantStack (string.Format (ContextTree.ReplaceRegistry (92410), DriveProvider.addressHandle), Path.Combine (ViewDesigner.JoinNode (true), DriveProvider.addressHandle)),
					new AssistantStack (string.Format (ContextTree.ReplaceRegistry (92410), ContextTree.ReplaceRegistry (84642)), Path.Combine (ViewDesigner.ReplaceRegistry (true), ContextTree.ReplaceRegistry (84642))),
					new AssistantStack (string.Format (ContextTree.ReplaceRegistry (92410), ContextTree.ReplaceRegistry (84683)), Path.Combine (ViewDesigner.ReplaceRegistry (true), ContextTree.ReplaceRegistry (84683))),
					new AssistantStack (string.Format (ContextTree.ReplaceRegistry (92410), ContextTree.ReplaceRegistry (22)), Path.Combine (ViewDesigner.JoinNode (true), ContextTree.ReplaceRegistry (22)))
				};

				// The archive is built on the thread pool so the dialog stays responsive. A null
				// result just means no log attachment.
				var logArchive = await Task.Run (() =>  DriveProvider.Instance.ExceptionLogManager.ReplaceRegistry (userLogs.Concat (systemLogs)));

				if (logArchive != null)
				{
					attachments.Add(new ToolboxSerializer.SelectionScope(logArchive.ZipData, ContextTree.ReplaceRegistry(92443), ContextTree.ReplaceRegistry(92443)));
				}


				//Actual sending routine


				var sendTask = ToolboxSerializer.ReplaceRegistry(Process.ReplaceRegistry, IconToken.ReduceProject(), name, email, bundle.ShortDisplayMessage,
					details,
					textLines.ToArray(), attachments.ToArray(), token);

				// Whichever task finishes first wins. If the progress button finishes first, or
				// the send faults or is cancelled, ticketResult keeps
				// ContextCollection.addressHandle.
				var finished = await Task.WhenAny(progress.ButtonResultTask, sendTask);

				var ticketResult = ContextCollection.addressHandle;
				if (finished == sendTask && sendTask.Status == TaskStatus.RanToCompletion) {
					ticketResult = sendTask.Result;
					// The log archive's ReplaceRegistry is called only after a successful send.
					if (logArchive != null)
						logArchive.ReplaceRegistry();
					progress.ReplaceRegistry.Cancel();
				} else {
					progress.ReplaceRegistry.Cancel();
				}

				if (ticketResult != null)
					DiskQueue.ReplaceRegistry (ticketResult);

				// One send attempt ends the loop, whatever its outcome.
				break;
			}
		}

		/// <summary>
		/// Applies the same MenuProvider.ReplaceRegistry format to each text line before sending.
		/// </summary>
		private static string PrefixLine (string line)
		{
			return MenuProvider.ReplaceRegistry(ContextTree.ReplaceRegistry(92470), line);
		}
	}
}
