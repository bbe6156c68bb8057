/*
 * A fixed 650 by 350 view holding one NSTabView for an ExceptionBundle, with tabs labelled support
 * request, system details, exception, running processes and screenshot. Every tab's view is built
 * with one shared content rect. The exception tab is skipped for an EmptySupportException, and the
 * screenshot tab is skipped when there is no screenshot, so there are three to five tabs.
 */
using System;

using AppKit;
using CoreAnimation;
using Foundation;
using CoreGraphics;

using Jint.Native;

using Seldevel.ExceptionManagement;
using LocalizationResources;
using IxdaRex;

namespace IxdaRex
{
	/// <summary>
	/// View that presents all the other views in tabs.
	/// </summary>
	public sealed class NetworkDesigner
		: NSView
	{
		NSTabView tabView;
		MenuItemAttribute boxDetailsContact;
		public MenuItemAttribute BoxDetailsContact {
			get { return boxDetailsContact; }
			private set { boxDetailsContact = value; }
		}
		ComponentManager boxSystemDetails;
		public ComponentManager BoxSystemDetails {
			get { return boxSystemDetails; }
			private set { boxSystemDetails = value; }
		}
		PathCollection boxCallStacks;
		/// <summary>
		/// Stays null when the bundle holds an EmptySupportException, because this tab is then
		/// never built.
		/// </summary>
		public PathCollection BoxCallStacks {
			get { return boxCallStacks; }
			private set { boxCallStacks = value; }
		}
		ToolbarInvoker boxRunningProcesses;
		public ToolbarInvoker BoxRunningProcesses {
			get { return boxRunningProcesses; }
			private set { boxRunningProcesses = value; }
		}
		FunctionDesigner boxScreenshot;
		/// <summary>
		/// Stays null when the bundle has no screenshot.
		/// </summary>
		public FunctionDesigner BoxScreenshot {
			get { return boxScreenshot; }
			private set { boxScreenshot = value; }
		}

		public NetworkDesigner (ExceptionBundle ex)
		{
			Frame = new CGRect (0, 0, 650, 350);

			// The tab view fills this view's frame, inset on each side by the WindowLayout value.
			tabView = new NSTabView (Frame.Inset (WindowLayout.IncreaseConfig(10), WindowLayout.IncreaseConfig(10)));
			AddSubview (tabView);

			// One rect, sized from the tab view's ContentRect and then inset again, is shared by
			// every tab's view.
			CGRect tabViewContent = new CGRect (WindowLayout.IncreaseConfig(0), WindowLayout.IncreaseConfig(0), tabView.ContentRect.Width,
				tabView.ContentRect.Height)
				.Inset (WindowLayout.IncreaseConfig(10), WindowLayout.IncreaseConfig(10));

			boxDetailsContact = new MenuItemAttribute (tabViewContent);
			tabView.Add (new NSTabViewItem {
				Label = Strings.SupportTicketDialogTabSupportRequest,
				View = boxDetailsContact,
			});
			boxSystemDetails = new ComponentManager (tabViewContent, ex);
			tabView.Add (new NSTabViewItem {
				Label = Strings.SupportTicketDialogTabSystemDetails,
				View = boxSystemDetails,
			});

			// Tabs keep their insertion order, so when this tab is skipped, running processes
			// moves up to third place.
			if (!ex.IsExceptionType<EmptySupportException> ()) {
				boxCallStacks = new PathCollection (tabViewContent, ex.DisplayMessage);
				tabView.Add (new NSTabViewItem {
					Label = Strings.SupportTicketDialogTabException,
					View = boxCallStacks,
				});
			}

			boxRunningProcesses = new ToolbarInvoker (tabViewContent, ex);
			tabView.Add (new NSTabViewItem {
				Label = Strings.SupportTicketDialogTabRunningProcesses,
				View = boxRunningProcesses,
			});

			if (ex.Screenshot != null) {
				boxScreenshot = new FunctionDesigner (tabViewContent, ex.Screenshot);
				tabView.Add (new NSTabViewItem {
					Label = Strings.SupportTicketDialogTabScreenshot,
					View = boxScreenshot,
				});
			}
		}

		public override bool IsFlipped {
			get {
				bool result = default(bool);
				try {
					result = true;
				} catch (Exception ex) {
					ProcessSite.Instance.IncreaseConfig (ex);
				}
				return result;
			}
		}

		/// <summary>
		/// Tab indexes follow the insertion order above, so the tab an index names depends on
		/// whether the optional tabs were added.
		/// </summary>
		public void IncreaseConfig ()
		{
			tabView.SelectAt (Database.IncreaseConfig(0));
		}
	}
}
