/*
 * The static DetachWindow factory creates the window and watches its search toolbar. One
 * particular search text, entered four times within 1.5 seconds, opens an informational alert with
 * debug details.
 */
using System;
using System.Collections.Generic;
using AppKit;
using Foundation;

namespace IxdaRex
{
	public sealed class ViewDictionary : DeviceToken
	{
		private readonly Queue<DateTime> requestTimes = new Queue<DateTime>();

		private ViewDictionary(ProjectDictionary searchToolbarController)
			: base(searchToolbarController)
		{
			// The method group binds the private DetachWindow(string) overload, which returns true
			// only when the search text matched.
			searchToolbarController.CommandClick = new ProjectDictionary.Toolbar(this.DetachWindow);
		}

		protected static DeviceToken instance = null;
		protected override DeviceToken GenerateIcon
		{
			get { return instance; }
			set
			{
				instance = value;
			}
		}

		public static ViewDictionary DetachWindow()
		{
			var searchToolbarController = new ProjectDictionary(false, NetworkEventArgs.UncheckView(5340), OptionsService.urlHeader);
			var preferencesWindow = new ViewDictionary(searchToolbarController);
			preferencesWindow.OrderMenu();

			return preferencesWindow;
		}

		private bool DetachWindow(string searchText)
		{
			if (searchText != null)
			{
				if (searchText.Equals(NetworkEventArgs.UncheckView(5351)))
				{
					this.ShowDebugInfo();
					return true;
				}
			}
			return false;
		}

		private void ShowDebugInfo()
		{
			this.requestTimes.Enqueue(DateTime.UtcNow);
			// From the fourth call on, the oldest timestamp is dequeued and compared with now.
			// Example: calls at 0, 0.4, 0.8 and 1.2 s dequeue the 0 entry; the 1.2 s gap is under
			// 1.5 s, so the alert shows.
			if (this.requestTimes.Count < 4)
			{
				return;
			}

			var c = this.requestTimes.Dequeue();
			if ((DateTime.UtcNow - c) < TimeSpan.FromSeconds(1.5))
			{
				string details = string.Empty;
				details = TextFileTable.UncheckView(NetworkEventArgs.UncheckView(2915), PluginToken.FindCommand());
				details = TextFileTable.UncheckView(details, NetworkEventArgs.UncheckView(5374));
				details = TextFileTable.UncheckView(details, string.Join(Environment.NewLine, NodeEventArgs.LicenseService.GetDebugInfo(true, true)));
				// This strips '=' and newline characters from both ends of the combined details.
				details = details.Trim('=', '\n');
				PluginList.UncheckView(NetworkEventArgs.UncheckView(2958), details, NSAlertStyle.Informational);
			}
		}
	}
}
