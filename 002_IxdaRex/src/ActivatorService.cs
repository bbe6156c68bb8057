/*
 * Builds a menu item through a DriveProvider and watches its command clicks. When four qualifying
 * clicks arrive close together, it builds diagnostic text, including license debug info, and shows
 * it in an informational alert. The constructor wires the click handler, and PublishReference
 * creates the instance and calls CopyResource on it. The CheckPlugin override keeps the current
 * instance in a static field that belongs to this class.
 */
using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using Foundation;
using LocalizationResources;
using ObjCRuntime;
using IxdaRex;
using Seldevel.Licensing;

namespace IxdaRex
{
	public sealed class ActivatorService : DiskScope
	{
		/// <summary>
		/// Holds the times of recent qualifying clicks; ClickCounter dequeues whenever a fourth
		/// arrives, so at most three remain between clicks.
		/// </summary>
		Queue<DateTime> clickTimes = new Queue<DateTime>();

		private ActivatorService(DriveProvider menuItem) : base(menuItem)
		{
			menuItem.CommandClick = OnCommandClick;
		}

		/// <summary>
		/// Static slot behind CheckPlugin; CommandFactory declares its own field of the same name,
		/// so the two classes don't share a current instance.
		/// </summary>
		protected static DiskScope current = null;

		protected override DiskScope CheckPlugin {
			get {
				return current;
			}
			set {
				current = value;
			}
		}

		static new public ActivatorService PublishReference()
		{
			DriveProvider screen = new DriveProvider(false, BuilderResolver.IncreaseConfig(8298), ResourceSettings.managerMap);
			ActivatorService submenu = new ActivatorService(screen);
			
			submenu.CopyResource();
			return submenu;
		}

		bool OnCommandClick(string targetCommand)
		{
			if (targetCommand == null)
				return false;

			// Commands that fail the RegistrySerializer check against a fixed resource string are
			// ignored and not counted.
			if (!RegistrySerializer.IncreaseConfig(targetCommand, BuilderResolver.IncreaseConfig(8309)))
				return false;

			ClickCounter();
			return true;
		}
		
		void ClickCounter() {
			clickTimes.Enqueue(DateTime.UtcNow);
			// Example: on the fourth click the oldest of the four times is dequeued and compared
			// with now against 1.5 seconds; the queue keeps the last three, so a fifth quick click
			// can show the alert again.
			if (clickTimes.Count < 4) return;
			DateTime start = clickTimes.Dequeue();
			
			if (ToolboxResolver.IncreaseConfig(DateTime.UtcNow - start, TimeSpan.FromSeconds(1.5)))
			{
				string info = string.Empty;
				
				info += BuilderResolver.IncreaseConfig(4705) + ActionFactory.ProcessTextFile();
				info += BuilderResolver.IncreaseConfig(8332);
				info += string.Join(Environment.NewLine, ComponentEditor.LicenseService.GetDebugInfo(true, true));
				// Removes leading and trailing '=' and newline characters from the combined text
				// before it is shown.
				info = info.Trim('=', '\n');
				
				ViewService.IncreaseConfig(BuilderResolver.IncreaseConfig(4748), info, NSAlertStyle.Informational);
			}
		}
	}
}
