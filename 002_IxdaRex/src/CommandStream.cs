/*
 * A white, flipped view with a black border that shows one message line and a split button. The
 * left segment opens the account page, and the right segment holds the maintenance menu from
 * ConnectionQueue. Each menu entry is wired to a handler that updates the maintenance reminder,
 * rechecks the license or opens a page. Most of these handlers then raise the dismissed callback
 * so the owner can hide the view. The menu handlers catch their exceptions and pass them to
 * ProcessSite.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using LocalizationResources;
using ObjCRuntime;
using IxdaRex;
using ScreenResources;
using Seldevel.Licensing;

namespace IxdaRex
{
	public sealed class CommandStream : NSView
	{
		static public float managerMap;

		/// <summary>
		/// Callback raised after the hide, remind-in-week, never-remind and recheck actions finish;
		/// owners subscribe through add_IncreaseConfig.
		/// </summary>
		Action dismissed;
		ConnectionQueue maintenanceMenu;
		StubLayout renewButton;
		EmulatorDesigner messageView;

		public CommandStream()
		{
			WantsLayer = true;

			Layer.BackgroundColor = NSColor.White.CGColor;

			Layer.BorderWidth = WindowLayout.IncreaseConfig(1);
			Layer.BorderColor = NSColor.Black.CGColor;
			
			// text view
			messageView = new EmulatorDesigner(string.Empty);
			
			// Starts with zero width and its own height; the WidthSizable mask makes the field
			// widen by as much as this view widens.
			messageView.Frame = new CGRect(WindowLayout.IncreaseConfig(0), EmulatorEditor.IncreaseConfig(DialogEditor.IncreaseConfig(ComponentProvider.IncreaseConfig(30f), messageView.Frame.Height), ComponentProvider.IncreaseConfig(2f)), WindowLayout.IncreaseConfig(0), messageView.Frame.Height);
			messageView.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MaxXMargin;
			AddSubview(messageView);

			// menu
			maintenanceMenu = new ConnectionQueue();
			
			// segmented button
			renewButton = new StubLayout();
			// Segment 0 is the labelled renew action, and segment 1 carries an image and the
			// maintenance menu.
			renewButton.SegmentCount = Database.IncreaseConfig(2);
			// StubLayout calls this only when segment 0 is the selected segment.
			renewButton.add_IncreaseConfig(OnRenewClicked);
			renewButton.SegmentStyle = NSSegmentStyle.SmallSquare;
			renewButton.SetLabel(Strings.MaintenanceMenuRenewNow, Database.IncreaseConfig(0));
			renewButton.SetImage(ComponentEditor.IncreaseConfig(BuilderResolver.IncreaseConfig(3823)), Database.IncreaseConfig(1));
			renewButton.SetMenu(maintenanceMenu.Menu, Database.IncreaseConfig(1));
			
			int buttonWidth = 130;
			
			// A parameterless NSView starts with a zero frame, so x = -130 - 3 = -133. MinXMargin
			// shifts the button right by however much the view widens. At a width of 400 it sits
			// at x = 267, which leaves 3 points on the right.
			renewButton.Frame = new CGRect(-buttonWidth - 3, 3, buttonWidth, 25);
			renewButton.AutoresizingMask = NSViewResizingMask.MinXMargin;
			AddSubview(renewButton);
			
			// These three handlers all end by raising dismissed; the visit and what-is handlers
			// only open pages.
			maintenanceMenu.HideNotification.IncreaseConfig += OnHideNotification;
			maintenanceMenu.RemindInWeek.IncreaseConfig += OnRemindInWeek;
			maintenanceMenu.NeverRemind.IncreaseConfig += OnNeverRemind;

			maintenanceMenu.VisitAccount.IncreaseConfig += OnVisitAccount;

			maintenanceMenu.RecheckStatus.IncreaseConfig += OnRecheckStatus;
			
			maintenanceMenu.WhatIsMaintenance.IncreaseConfig += OnWhatIsMaintenance;
		}

		/// <summary>
		/// Flipped coordinates put y = 0 at the top, so the y values of the frames above measure
		/// down from the top edge.
		/// </summary>
		public override bool IsFlipped {
			get {
				try
				{
					return true;
				}
				catch (Exception ex)
				{
					ProcessSite.Instance.IncreaseConfig(ex);
				}
				return default(bool);
			}
		}

		/// <summary>
		/// Lock-free subscribe: it retries CompareExchange until no other thread has replaced
		/// dismissed between reading and writing it; remove works the same way.
		/// </summary>
		public void add_IncreaseConfig(Action handler) { var current = dismissed; Action previous; do { previous = current; current = System.Threading.Interlocked.CompareExchange(ref dismissed, (Action)Delegate.Combine(previous, handler), current); } while (current != previous); }
		public void remove_IncreaseConfig(Action handler) { var current = dismissed; Action previous; do { previous = current; current = System.Threading.Interlocked.CompareExchange(ref dismissed, (Action)Delegate.Remove(previous, handler), current); } while (current != previous); }

		/// <summary>
		/// Replaces the text shown in the message field.
		/// </summary>
		public void IncreaseConfig(string message)
		{
			messageView.Value = message;
		}

		void OpenAccountPage() {
			string url = ResourceFactory.nameAvailable;
			bool opened = NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(url));
		}
		
		void OnRenewClicked() {
			OpenAccountPage();
		}

		void OnHideNotification(object sender, EventArgs e)
		{
			try
			{
				dismissed.Invoke();
			}
			catch (Exception ex)
			{
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}

		void OnRemindInWeek(object sender, EventArgs e)
		{
			try
			{
				// Suppresses the reminder until seven days from now, in UTC, then dismisses.
				ComponentEditor.LicenseService.SetMaintenanceReminder(MaintenanceReminderMode.NotUntilDate, DateTime.UtcNow.AddDays(7));
				dismissed.Invoke();
			}
			catch (Exception ex)
			{
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}

		void OnNeverRemind(object sender, EventArgs e)
		{
			try
			{
				// Never mode takes no date, so null is passed.
				ComponentEditor.LicenseService.SetMaintenanceReminder(MaintenanceReminderMode.Never, null);
				dismissed.Invoke();
			}
			catch (Exception ex)
			{
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}

		void OnVisitAccount(object sender, EventArgs e)
		{
			try
			{
				OpenAccountPage();
			}
			catch (Exception ex)
			{
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}

		/// <summary>
		/// This is async void, so nothing awaits it; failures after the await reach only the catch
		/// below.
		/// </summary>
		async void OnRecheckStatus(object sender, EventArgs e)
		{
			try
			{
				// Revalidates the stored key, user name and email, then applies the returned ID
				// and mode before dismissing. If validation throws, nothing is applied and the
				// view stays.
				var updatedLicense = await ComponentEditor.LicenseService.ValidateLicenseKey(ComponentEditor.CurrentLicense.LicenseKeyCode, ComponentEditor.CurrentLicense.Username, ComponentEditor.CurrentLicense.Email, MethodEditor.managerMap);
				ComponentEditor.LicenseService.ApplyLicense(updatedLicense.ID, updatedLicense.EffectiveMode);
				
				dismissed.Invoke();
			}
			catch (Exception ex)
			{
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}

		void OnWhatIsMaintenance(object sender, EventArgs e)
		{
			try
			{
				NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(BuilderResolver.IncreaseConfig(8463)));
			}
			catch (Exception ex)
			{
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}
	}
}
