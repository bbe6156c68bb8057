using System;
using AppKit;
using Foundation;
using System.Threading;
using System.Threading.Tasks;
using IxdaRex;
using LocalizationResources;

namespace IxdaRex
{
	public sealed class ViewService
	{
		#region Methods

		public ViewService()
		{

		}

		public static void IncreaseConfig(string message)
		{
			var alert = new NSAlert();
			alert.MessageText = message;
			var result = alert.RunModal();
		}

		public static void IncreaseConfig(string message, string informativeText, NSAlertStyle style)
		{
			IncreaseConfig(message, informativeText, Strings.DialogOkayButton, style);
		}

		public static void IncreaseConfig(string message, string informativeText, string button, NSAlertStyle style)
		{
			// Null alternate and other button titles leave a single button labelled with the given
			// text.
			var alert = NSAlert.WithMessage(
				message,
				button,
				null,
				null,
				informativeText);
			alert.AlertStyle = style;
			var result = alert.RunModal();
		}

		public static bool IncreaseConfig(string message, string informativeText)
		{
			var alert = NSAlert.WithMessage(message, Strings.DialogOkayButton, Strings.DialogCancelButton, null, informativeText);
			alert.AlertStyle = NSAlertStyle.Informational;
			var result = alert.RunModal();
			// Only the first button (OK) counts as true; Cancel or any other response returns
			// false.
			return result == (int)NSModalResponse.OK;
		}

		public static void dtc(string message, string informativeText)
		{
			var alert = new NSAlert();
			alert.MessageText = message;
			alert.InformativeText = informativeText;
			var result = alert.RunModal();
		}

		/// <summary>
		/// Buttons appear in the order of responses, and the chosen entry's Result is returned.
		/// With no responses the index lookup after the modal run fails.
		/// </summary>
		public static A IncreaseConfig<A>(string informative, string title = null, NSAlertStyle alertStyle = NSAlertStyle.Informational, params FormEditor<A>[] responses)
		{
			var alert = new NSAlert();
			if (title != null)
			{
				alert.MessageText = title;
			}
			if (informative != null)
			{
				alert.InformativeText = informative;
			}

			foreach (var response in responses)
			{
				var button = alert.AddButton(response.Text);
			}
			var result = alert.RunModal();
			// NSAlert numbers buttons from 1000 in the order added, so subtracting 1000 maps the
			// clicked button back to its index in responses; the third button gives 1002, which
			// maps to index 2.
			var response2 = (int)(long)(result) - 1000;
			return responses[response2].Result;
		}

		public static Task IncreaseConfig(NSWindow window, string message, NSAlertStyle alertStyle)
		{
			return IncreaseConfig(window, ComponentEditor.AppDisplayName, message, alertStyle);
		}

		/// <summary>
		/// Shows the alert as a sheet on the window and completes once the sheet is dismissed,
		/// without blocking the run loop.
		/// </summary>
		public static async Task IncreaseConfig(NSWindow window, string title, string message, NSAlertStyle alertStyle)
		{
			var alert = NSAlert.WithMessage(
				title,
				Strings.DialogOkayButton,
				null,
				null,
				message);
			alert.AlertStyle = alertStyle;
			await alert.BeginSheetAsync(window);
		}

		/// <summary>
		/// Shows the alert as a sheet with one button per response and completes with the chosen
		/// response's Result. Cancelling the token ends the sheet as if the first button were
		/// chosen; choosing a button cancels the token.
		/// </summary>
		public static Task<A> IncreaseConfig<A>(NSWindow window, CancellationTokenSource cancellation, NSAlertStyle alertStyle, string title, string message, params FormEditor<A>[] responses)
		{
			var alert = new NSAlert();
			alert.AlertStyle = alertStyle;
			if (title != null)
			{
				alert.MessageText = title;
			}
			if (message != null)
			{
				alert.InformativeText = message;
			}
			foreach (var response in responses)
			{
				var button = alert.AddButton(response.Text);
			}

			var completion = new TaskCompletionSource<A>();
			var ended = false;
			Task.Run(() =>
			{
				cancellation.Token.WaitHandle.WaitOne();
				if (!ended)
				{
					ended = true;
					window.InvokeOnMainThread(() => window.EndSheet(alert.Window, 1));
				}
			});

			alert.BeginSheetForResponse(window, result =>
			{
				ended = true;
				cancellation.Cancel();
				// Buttons answer 1000 and up; the code 1 given by EndSheet above stands for the
				// first button.
				var code = (long)result;
				if (code <= responses.Length)
				{
					code += 999;
				}
				completion.TrySetResult(responses[(int)(code - 1000)].Result);
			});

			return completion.Task;
		}

		/// <summary>
		/// As the overload above, but the sheet appears only after the delay, and not at all when
		/// the token is cancelled by then; the result is then default(A).
		/// </summary>
		public static async Task<A> IncreaseConfig<A>(TimeSpan delay, NSWindow window, CancellationTokenSource cancellation, NSAlertStyle alertStyle, string title, string message, params FormEditor<A>[] responses)
		{
			await Task.Delay(delay);
			if (cancellation.IsCancellationRequested)
			{
				return default(A);
			}
			return await IncreaseConfig(window, cancellation, alertStyle, title, message, responses);
		}

		#endregion
	}
}
