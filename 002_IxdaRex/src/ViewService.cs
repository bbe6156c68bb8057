using System;
using AppKit;
using Foundation;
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

		#endregion
	}
}
