/*
 * Shows AppKit alerts, either app-modal through RunModal or as sheets attached to a parent window.
 * Modal overloads return nothing, a bool for the default button, or the Result of the ConfigEditor
 * option whose button was pressed. Sheet overloads return Tasks. The option-returning sheet first
 * awaits a delay task, then builds the alert and completes a TaskCompletionSource from the sheet's
 * response callback. Meanwhile a background task waits on a cancellation token so the sheet can be
 * ended from outside.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;
using Foundation;

namespace IxdaRex
{
	public sealed class DiskQueue
	{
		public static void ReplaceRegistry(string message)
		{
			NSAlert alert = new NSAlert();
			alert.MessageText = message;
			nint result = alert.RunModal();
		}

		public static void ReplaceRegistry(string message, NSAlertStyle alertStyle)
		{
			NSAlert alert = new NSAlert();
			alert.MessageText = message;
			alert.AlertStyle = alertStyle;
			nint result = alert.RunModal();
		}

		public static void ReplaceRegistry(string message, string details, NSAlertStyle alertStyle)
		{
			JoinNode(message, details, LocalizationResources.Strings.DialogOkayButton, alertStyle);
		}

		public static void JoinNode(string messageText, string informativeText, string okayButtonText, NSAlertStyle alertStyle)
		{
			NSAlert alert = NSAlert.WithMessage(messageText, okayButtonText, null, null, informativeText);
			alert.AlertStyle = alertStyle;
			nint result = alert.RunModal();
		}

		public static bool ReplaceRegistry(string message, string details)
		{
			// Alerts built with WithMessage report their default button as 1, which is why the
			// response is compared with a value built from 1.
			NSAlert alert = NSAlert.WithMessage(message, LocalizationResources.Strings.DialogOkayButton, LocalizationResources.Strings.DialogCancelButton, null, details);
			alert.AlertStyle = NSAlertStyle.Informational;

			nint response = alert.RunModal();
			nint okayResponse = NodeEventArgs.ReplaceRegistry(1);

			return ContextStack.ReplaceRegistry(response, okayResponse);
		}

		/// <summary>
		/// Shows a modal dialog with a message and informative text.
		/// </summary>
		public static void esc(string message, string informativeText)
		{
			NSAlert alert = new NSAlert();
			alert.MessageText = message;
			alert.InformativeText = informativeText;
			nint result = alert.RunModal();
		}

		public static A ReplaceRegistry<A>(string details, string message = null, NSAlertStyle alertStyle = NSAlertStyle.Informational, params ConfigEditor<A>[] options)
		{
			NSAlert alert = new NSAlert();

			if (message != null)
				alert.MessageText = message;

			if (details != null)
				alert.InformativeText = details;

			foreach (ConfigEditor<A> option in options)
			{
				NSButton button = alert.AddButton(option.Text);
			}

			nint response = alert.RunModal();
			nint buttonIndex = EditorCollection.ReplaceRegistry(response, NodeEventArgs.ReplaceRegistry(1000));
			return options[ProjectStream.ReplaceRegistry(buttonIndex)].Result;
		}

		public static Task ReplaceRegistry(NSWindow parentWindow, string informativeText, NSAlertStyle alertStyle)
		{
			return ReplaceRegistry(parentWindow, DatabaseResolver.AppDisplayName, informativeText, alertStyle);
		}

		public static async Task ReplaceRegistry(NSWindow parentWindow, string message, string informativeText, NSAlertStyle alertStyle)
		{
			NSAlert alert = NSAlert.WithMessage(message, LocalizationResources.Strings.DialogOkayButton, null, null, informativeText);
			alert.AlertStyle = alertStyle;
			await alert.BeginSheetAsync(parentWindow);
		}

		public static Task<A> ReplaceRegistry<A>(NSWindow parentWindow,
		                                         string message,
		                                         string informativeText,
		                                         NSAlertStyle alertStyle,
		                                         ConfigEditor<A>[] options)
		{
			return ReplaceRegistry(parentWindow, TimeSpan.Zero, message, informativeText, alertStyle, options);
		}

		public static async Task<A> ReplaceRegistry<A>(NSWindow parentWindow, TimeSpan delay, string messageText, string informativeText, NSAlertStyle alertStyle, ConfigEditor<A>[] options)
		{
			CancellationTokenSource cts2 = new CancellationTokenSource();
			// The sheet is not shown until this delay task finishes; with TimeSpan.Zero, as the
			// overload above passes, it is shown without waiting.
			Task task2 = ServerCollection.ReplaceRegistry(delay);

			await task2;

			if (cts2.IsCancellationRequested)
				return default(A);

			A option2 = await ReplaceRegistry(parentWindow, cts2, alertStyle, messageText, informativeText, options);

			return option2;
		}

		static Task<A> ReplaceRegistry<A>(NSWindow parentWindow, CancellationTokenSource cancellation,
		                                  NSAlertStyle alertStyle, string message, string informativeText,
		                                  ConfigEditor<A>[] options)
		{
			var alert = new NSAlert();
			if (message != null)
				alert.MessageText = message;

			if (informativeText != null)
				alert.InformativeText = informativeText;

			foreach (var option in options)
			{
				var button = alert.AddButton(option.Text);
			}

			var completion = new TaskCompletionSource<A>();
			// The background task and the sheet callback share this flag, so only the first of
			// them to run acts on the sheet's end.
			bool cancelled = false;

			Task.Run(delegate
			{
				// This blocks a pool thread until the token is cancelled. When the user answers,
				// the callback cancels the token, this wakes, sees cancelled already true and does
				// nothing. If the token is cancelled first, the sheet is ended on the main thread
				// with a code built from 1, which in turn runs the callback.
				bool signaled = cancellation.Token.WaitHandle.WaitOne();
				if (!cancelled)
				{
					cancelled = true;
					parentWindow.InvokeOnMainThread(() => parentWindow.EndSheet(alert.Window, NodeEventArgs.ReplaceRegistry(1)));
				}
			});

			alert.BeginSheetForResponse(parentWindow, delegate (nint response)
			{
				cancelled = true;
				cancellation.Cancel();
				// This is the same response-to-index mapping as the modal overload, but a response
				// tested against a value built from options.Length is first rewritten with a value
				// built from 999.
				if (DatabaseManager.ReplaceRegistry(response, NodeEventArgs.ReplaceRegistry(options.Length)))
				{
					response = PackageSerializer.ReplaceRegistry(response, NodeEventArgs.ReplaceRegistry(999));
				}
				nint optionIndex = EditorCollection.ReplaceRegistry(response, NodeEventArgs.ReplaceRegistry(1000));
				// TrySetResult is used because the result must be set only once and must not throw
				// if the task is already complete.
				completion.TrySetResult(options[ProjectStream.ReplaceRegistry(optionIndex)].Result);
			});

			return completion.Task;
		}
	}
}
