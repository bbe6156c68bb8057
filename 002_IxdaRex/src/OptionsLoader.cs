/*
 * Runs the support ticket dialog for an exception and, once the user submits, sends the ticket
 * with diagnostic attachments. The Exception overload wraps the exception in an ExceptionBundle
 * and discards OperationCanceledException. The bundle overload shows a NetworkDesigner view in a
 * looping dialog, and every failed check or extra-button action shows the dialog again. The loop
 * breaks only after a send has been started. That send then races the progress dialog's button,
 * and whichever finishes first decides what gets cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using LocalizationResources;
using Newtonsoft.Json;
using Seldevel.ExceptionManagement;

namespace IxdaRex {
	public static class OptionsLoader {
		public static async Task IncreaseConfig(NSWindow window, Exception exception) {
			try {
				await IncreaseConfig(window, ProcessSettings.IncreaseConfig(new ExceptionBundle(exception)));
			}
			catch (OperationCanceledException) {
			}
		}

		public static async Task IncreaseConfig(NSWindow window, ExceptionBundle bundle) {
			// A hidden owner window is replaced with ReferenceStream.managerMap; a null window is
			// passed on unchanged.
			if(window != null) {
				var isVisible = window.IsVisible;
				if(!isVisible) {
					window = ReferenceStream.managerMap;
				}
			}

			var ticketView = new NetworkDesigner(bundle);

			var dialog = new XmlFileToken<Action>(window, ticketView, string.Empty);

			while (true) {
				var cancelTitle = LocalizationResources.Strings.DialogCancelButton;

				// The first button's action calls ConfigScope.IncreaseConfig with the bundle as
				// indented JSON; the send button has a null action, so choosing it yields null
				// here.
				var chosenAction = await dialog.IncreaseConfig(cancelTitle, false, new[] {
					FormEditor<Action>.IncreaseConfig(BuilderResolver.IncreaseConfig(5203), () => ConfigScope.IncreaseConfig(bundle.ToJson(Formatting.Indented))),
					FormEditor<Action>.IncreaseConfig(LocalizationResources.Strings.SupportTicketDialogSendNow, null) });

				// A non-null result came from the first button: run it and show the dialog again
				// without validating anything.
				if(chosenAction != null) {
					chosenAction();
					continue;
				}

				ticketView.IncreaseConfig();

				var detailsView = ticketView.BoxDetailsContact;

				var nameValue = detailsView.NameField.StringValue;
				var name = nameValue;

				// Whitespace-only input counts as empty; StoreStack.IncreaseConfig gets the
				// message and the offending field, and continue shows the dialog again.
				if(string.IsNullOrWhiteSpace(name)) {
					var nameRequiredMessage = LocalizationResources.Strings.SupportTicketDialogNameRequired;
					var nameDetailsView = ticketView.BoxDetailsContact;

					var nameField = nameDetailsView.NameField;
					StoreStack.IncreaseConfig(nameRequiredMessage, nameField);
					continue;
				}

				var emailDetailsView = ticketView.BoxDetailsContact;

				var emailField = emailDetailsView.EmailField;
				var emailValue = emailField.StringValue;
				var email = emailValue;

				if(string.IsNullOrWhiteSpace(email)) {
					var emailRequiredMessage = LocalizationResources.Strings.SupportTicketDialogEmailRequired;
					var requiredDetailsView = ticketView.BoxDetailsContact;

					var requiredEmailField = requiredDetailsView.EmailField;
					StoreStack.IncreaseConfig(emailRequiredMessage, requiredEmailField);
					continue;
				}

				var messageDetailsView = ticketView.BoxDetailsContact;

				var errorDetailsField = messageDetailsView.ErrorDetailsField;
				var errorDetailsValue = errorDetailsField.StringValue;
				var errorDetails = errorDetailsValue;

				// The checkbox is read only when a screenshot exists; its state is saved to
				// PlatformSettings for the next ticket.
				if(bundle.Screenshot != null) {
					var screenshotView = ticketView.BoxScreenshot;
					var screenshotCheckbox = screenshotView.SendScreenshotCheckbox;
					var checkboxState = screenshotCheckbox.State;
					var sendScreenshot = checkboxState == NSCellStateValue.On;
					ComponentEditor.PlatformSettings.SupportTicketSendImage = sendScreenshot;
				}

				// Name and email are saved before sending so the next form opens prefilled;
				// ComponentEditor.ViewMenuItem is called after the assignments.
				if(ComponentEditor.PlatformSettings != null) {
					ComponentEditor.PlatformSettings.SupportTicketEmail = email;
					ComponentEditor.PlatformSettings.SupportTicketName = name;
					ComponentEditor.ViewMenuItem();
				}

				// Debug lines run in this order: one platform and version line, then each license
				// debug line when LicenseService exists, then each system state line from the
				// bundle; the last two kinds share one prefix string.
				var debugLines = new List<string>();
				debugLines.Add(EmulatorTable.IncreaseConfig(BuilderResolver.IncreaseConfig(5238), QueueSet.About.Platform, BuilderResolver.IncreaseConfig(5269), QueueSet.About.FullVersion));
				if(ComponentEditor.LicenseService != null) {
					foreach (var licenseLine in ComponentEditor.LicenseService.GetDebugInfo(true, true)) {
						debugLines.Add(ConfigSet.IncreaseConfig(BuilderResolver.IncreaseConfig(5290), licenseLine));
					}
				}
				foreach(var stateLine in bundle.SystemState) {
					debugLines.Add(ConfigSet.IncreaseConfig(BuilderResolver.IncreaseConfig(5290), stateLine));
				}

				// Attachments are the screenshot if present, named from bundle.Id, then the bundle
				// zip, then the collected logs when collection returns a result.
				var attachments = new List<ToolbarStream.TemplateSet>();
				if(bundle.Screenshot != null) {
					attachments.Add(new ToolbarStream.TemplateSet(bundle.Screenshot, BuilderResolver.IncreaseConfig(5297), ConfigSet.IncreaseConfig(bundle.Id, BuilderResolver.IncreaseConfig(5318))));
				}
				attachments.Add(new ToolbarStream.TemplateSet(bundle.ToZip(), BuilderResolver.IncreaseConfig(5327), BuilderResolver.IncreaseConfig(5327)));

				// The four entries in systemLogs and userLogs name the same sources; only the
				// false or true flag passed to StubScope differs between the two sets.
				var systemLogs = new[] {
					new GroupList(string.Format(BuilderResolver.IncreaseConfig(5368), ProcessSite.managerMap), System.IO.Path.Combine(StubScope.GetLogsDirectory(false), ProcessSite.managerMap)),
					new GroupList(string.Format(BuilderResolver.IncreaseConfig(5368), BuilderResolver.IncreaseConfig(5399)), System.IO.Path.Combine(StubScope.GetAppSupportDirectory(false), BuilderResolver.IncreaseConfig(5399))),
					new GroupList(string.Format(BuilderResolver.IncreaseConfig(5368), BuilderResolver.IncreaseConfig(5440)), System.IO.Path.Combine(StubScope.GetAppSupportDirectory(false), BuilderResolver.IncreaseConfig(5440))),
					new GroupList(string.Format(BuilderResolver.IncreaseConfig(5368), BuilderResolver.IncreaseConfig(22)), System.IO.Path.Combine(StubScope.GetLogsDirectory(false), BuilderResolver.IncreaseConfig(22))),
				};
				var userLogs = new[] {
					new GroupList(string.Format(BuilderResolver.IncreaseConfig(5481), ProcessSite.managerMap), System.IO.Path.Combine(StubScope.GetLogsDirectory(true), ProcessSite.managerMap)),
					new GroupList(string.Format(BuilderResolver.IncreaseConfig(5481), BuilderResolver.IncreaseConfig(5399)), System.IO.Path.Combine(StubScope.GetAppSupportDirectory(true), BuilderResolver.IncreaseConfig(5399))),
					new GroupList(string.Format(BuilderResolver.IncreaseConfig(5481), BuilderResolver.IncreaseConfig(5440)), System.IO.Path.Combine(StubScope.GetAppSupportDirectory(true), BuilderResolver.IncreaseConfig(5440))),
					new GroupList(string.Format(BuilderResolver.IncreaseConfig(5481), BuilderResolver.IncreaseConfig(22)), System.IO.Path.Combine(StubScope.GetLogsDirectory(true), BuilderResolver.IncreaseConfig(22))),
				};

				// Log collection runs via Task.Run off the UI thread; a null result only means no
				// log attachment is added.
				var logResult = await Task.Run(() =>
					ProcessSite.Instance.ExceptionLogManager.IncreaseConfig(systemLogs.Concat(userLogs)));
				Deployment logArchive;

				if(logResult != null) {
					logArchive = logResult;
					attachments.Add(new ToolbarStream.TemplateSet(logArchive.ZipData, BuilderResolver.IncreaseConfig(5514), BuilderResolver.IncreaseConfig(5514)));
				}
				else {
					logArchive = null;
				}

				var showCancel = true;
				var sendingMessage = LocalizationResources.Strings.SupportTicketDialogSending;
				var progressResult = ProgressDialog.Show(showCancel, sendingMessage, window);
				var progressDialog = progressResult;

				var cancellation = new CancellationTokenSource();

				var sendTask = ToolbarStream.IncreaseConfig(
					QueueSet.About, ActionFactory.ProcessTextFile(), name, email,
					bundle.ShortDisplayMessage, errorDetails,
					debugLines.ToArray(),
					attachments.ToArray(),
					cancellation.Token);

				// If sending finishes first, logArchive.IncreaseConfig runs and the progress
				// dialog's token is cancelled; if the progress dialog's button task finishes
				// first, the send is cancelled through its token.
				var finishedTask = await Task.WhenAny(progressDialog.ButtonResultTask, sendTask);

				if(finishedTask == sendTask) {
					logArchive?.IncreaseConfig();
					progressDialog.CancelTokenSource.Cancel();
				}
				else {
					cancellation.Cancel();
				}

				// CopyResource runs after either outcome and the loop then ends, so each call
				// makes at most one send attempt.
				dialog.CopyResource();

				break;
			}
		}
	}
}
