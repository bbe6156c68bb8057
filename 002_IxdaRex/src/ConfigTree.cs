/*
 * Builds a fixed-size view holding a tab view whose pages show parts of an ExceptionBundle:
 * contact details, system details, an optional call-stack page, running processes and an optional
 * screenshot. The constructor creates each page view with one shared inner rectangle, keeps it in
 * a property with a private setter and adds it as a tab in that order, so tab positions shift when
 * optional pages are left out. OrderAssistant brings the first tab back to the front.
 */
using System;
using Foundation;
using AppKit;
using System.Linq;
using CoreGraphics;
using Seldevel.ExceptionManagement;
using LocalizationResources;

namespace IxdaRex
{
	public sealed class ConfigTree : NSView
	{
		private NSTabView tabs;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private ConnectionDesigner boxDetailsContact;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private DeviceTable boxSystemDetails;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private DiskDictionary boxCallStacks;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private DirectoryToken boxRunningProcesses;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private FileEditor boxScreenshot;

		private static float reserved1;
		private static float reserved2;

		public ConfigTree(ExceptionBundle bundle) {
			// The tab view and every page rectangle below are derived from this frame, so it must
			// be set before them.
			Frame = new CGRect (0f, 0f, 700f, 350f);

			// Tabs
			tabs = new NSTabView (CoreGraphics.RectangleFExtensions.Inset (Frame, AssistantStream.OrderAssistant (10), AssistantStream.OrderAssistant (10)));
			AddSubview (tabs);

			// Built at a local origin from the tab view's ContentRect and then inset, so each page
			// sits inside the tab content area; all pages share this one rectangle.
			var rect = CoreGraphics.RectangleFExtensions.Inset (new CGRect (AssistantStream.OrderAssistant (0), AssistantStream.OrderAssistant (0), tabs.ContentRect.Width, tabs.ContentRect.Height), AssistantStream.OrderAssistant (10), AssistantStream.OrderAssistant (10));

			//# Tab - Details
			BoxDetailsContact = new ConnectionDesigner (rect);
			var tabDetails = new NSTabViewItem () {
				Label = Strings.SupportTicketDialogTabSupportRequest,
				View = BoxDetailsContact,
			};
			tabs.Add (tabDetails);

			//# Tab - System
			BoxSystemDetails = new DeviceTable(rect, bundle);
			var tabSystem = new NSTabViewItem () {
				Label = Strings.SupportTicketDialogTabSystemDetails,
				View = BoxSystemDetails,
			};
			tabs.Add (tabSystem);

			//# Tab - Call Stacks
			if (!bundle.IsExceptionType<EmptySupportException>()) {
				var stackTraces = string.Join (Environment.NewLine, bundle.OriginalExceptionStackTraces);
				// Traces are joined one per line; an empty or whitespace-only result, such as from
				// an empty trace list, also skips the tab.
				if (!string.IsNullOrWhiteSpace (stackTraces)) {
					BoxCallStacks = new DiskDictionary(rect, stackTraces);
					var tabCallStacks = new NSTabViewItem () {
						Label = Strings.SupportTicketDialogTabException,
						View = BoxCallStacks,
					};
					tabs.Add (tabCallStacks);
				}
			}

			//# Tab - Running Process
			BoxRunningProcesses = new DirectoryToken(rect, bundle);
			var tabRunningProcesses = new NSTabViewItem () {
				Label = Strings.SupportTicketDialogTabRunningProcesses,
				View = BoxRunningProcesses,
			};
			tabs.Add (tabRunningProcesses);

			//# Tab - Screenshot
			if (bundle.Screenshot != null) {
				BoxScreenshot = new FileEditor(rect, bundle.Screenshot);
				var tabScreenshot = new NSTabViewItem () {
					Label = Strings.SupportTicketDialogTabScreenshot,
					View = BoxScreenshot,
				};
				tabs.Add (tabScreenshot);
			}
		}

		public override bool IsFlipped {
			get {
				return true;
			}
		}

		public ConnectionDesigner BoxDetailsContact {
			get {
				return boxDetailsContact;
			}
			private set {
				boxDetailsContact = value;
			}
		}

		public DeviceTable BoxSystemDetails {
			get {
				return boxSystemDetails;
			}
			private set {
				boxSystemDetails = value;
			}
		}

		public DiskDictionary BoxCallStacks {
			get {
				return boxCallStacks;
			}
			private set {
				boxCallStacks = value;
			}
		}

		public DirectoryToken BoxRunningProcesses {
			get {
				return boxRunningProcesses;
			}
			private set {
				boxRunningProcesses = value;
			}
		}

		public FileEditor BoxScreenshot {
			get {
				return boxScreenshot;
			}
			private set {
				boxScreenshot = value;
			}
		}

		/// <summary>Sets the first tab as the selected one.</summary>
		public void OrderAssistant() {
			// The Details tab is always added first, so this shows the contact page whichever
			// optional tabs exist.
			tabs.SelectAt(PartitionOptions.OrderAssistant(0));
		}
	}
}
