/*
 * A white, black-bordered banner view that shows a license message on the left and a two-segment
 * control at the top right: segment 0 is a text button and segment 1 is an icon that opens the
 * maintenance menu. The control's Activated event and each menu item's Clicked event lead to
 * handlers. These handlers open the account page, postpone the reminder by saving a date in
 * settings, revalidate the license, or open a help URL. Most of them then raise Hide so the owner
 * can remove the banner.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using LocalizationResources;

namespace IxdaRex
{
	public sealed class AssistantHelper : NSView
	{
		public static float addressHandle;

		private readonly DirectoryInvoker maintenanceMenu;
		private readonly ContextProvider renewButton;
		private readonly AddinSite messageLabel;

		public AssistantHelper()
		{
			// Layer stays null until the view is made layer-backed, so this must come before the
			// Layer properties below are set.
			WantsLayer = true;

			Layer.BackgroundColor = NSColor.White.CGColor;
			Layer.BorderWidth = 1;
			Layer.BorderColor = NSColor.Black.CGColor;

			messageLabel = new AddinSite(string.Empty);
			// The label's top is placed at 30 minus its height minus 2, so a 17-point label starts
			// at y 11. It starts at zero width and gains width as the view widens.
			messageLabel.Frame = new CGRect(0, 30 - messageLabel.Frame.Height - 2, 0, messageLabel.Frame.Height);
			messageLabel.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MaxXMargin;
			AddSubview(messageLabel);

			maintenanceMenu = new DirectoryInvoker();

			renewButton = new ContextProvider
			{
				SegmentCount = 2,
				SegmentStyle = NSSegmentStyle.SmallSquare
			};
			renewButton.Activated += RenewNow;
			renewButton.SetImage(NSImage.ImageNamed(NSImageName.AdvancedPreferences), 1);
			renewButton.SetMenu(maintenanceMenu.Menu, 1);
			// The setter also sizes and positions the button, so it has to run after renewButton
			// exists.
			MaintenanceMenuRenewNow = Strings.MaintenanceMenuRenewNow;
			AddSubview(renewButton);

			maintenanceMenu.HideNotification.Clicked += HideNotification;
			maintenanceMenu.RemindInWeek.Clicked += RemindInWeek;
			maintenanceMenu.NeverRemind.Clicked += NeverRemind;
			maintenanceMenu.VisitAccount.Clicked += VisitAccount;
			maintenanceMenu.RecheckStatus.Clicked += RecheckStatus;
			maintenanceMenu.WhatIsMaintenance.Clicked += WhatIsMaintenance;

			// This chained assignment gives all three items the same Hidden value, so subscription
			// licenses never see the postpone or explanation entries.
			maintenanceMenu.RemindInWeek.Hidden = maintenanceMenu.NeverRemind.Hidden = maintenanceMenu.WhatIsMaintenance.Hidden =
				DatabaseResolver.CurrentLicense.IsSubscription;
		}

		/// <summary>
		/// With a flipped view, the y values in the frames above and below are measured down from
		/// the top edge.
		/// </summary>
		public override bool IsFlipped
		{
			get { return true; }
		}

		#region Events
		public event Action Hide;
		#endregion

		public string MaintenanceMenuLicenseType
		{
			get { return messageLabel.Value; }
			set { messageLabel.Value = value; }
		}

		public string MaintenanceMenuRenewNow
		{
			get { return renewButton.GetLabel(0); }
			set
			{
				renewButton.SetLabel(value, 0);
				// The button's width comes from its label, fitted within 200 by 22. Its height is
				// fixed at 25, and it sits 3 points from the right and top edges. At construction
				// this view's width is still 0, so an 80-point button gets x of -83. The
				// MinXMargin setting then keeps it pinned to the right edge as the view grows.
				var w = renewButton.SizeThatFits(new CGSize(200, 22)).Width;
				renewButton.Frame = new CGRect(Frame.Width - w - 3, 3, w, 25);
				renewButton.AutoresizingMask = NSViewResizingMask.MinXMargin;
				renewButton.AutoresizesSubviews = false;
			}
		}

		private void OpenAccountPage()
		{
			var url = ProcessEventArgs.BuildDomain(DatabaseResolver.CurrentLicense);
			var result = NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(url));
		}

		private void RenewNow()
		{
			OpenAccountPage();
		}

		private void HideNotification(object sender, EventArgs e)
		{
			Hide();
		}

		private void RemindInWeek(object sender, EventArgs e)
		{
			DatabaseResolver.GeneralSettings.HideMaintReminderTill = DateTime.Now.Add(TimeSpan.FromDays(7));
			DatabaseResolver.SettingStorage.SaveClientSettings(DatabaseResolver.SettingStorage.GetClientSettings());
			Hide();
		}

		private void NeverRemind(object sender, EventArgs e)
		{
			// 36500 days is about 100 years, which puts the reminder date out of reach.
			DatabaseResolver.GeneralSettings.HideMaintReminderTill = DateTime.Now.Add(TimeSpan.FromDays(36500));
			DatabaseResolver.SettingStorage.SaveClientSettings(DatabaseResolver.SettingStorage.GetClientSettings());
			Hide();
		}

		private void VisitAccount(object sender, EventArgs e)
		{
			OpenAccountPage();
		}

		/// <summary>
		/// As an async void handler, any failure in validation or ApplyLicense is not seen by the
		/// caller, and Hide is raised only after both finish.
		/// </summary>
		private async void RecheckStatus(object sender, EventArgs e)
		{
			var license = await DatabaseResolver.LicenseService.ValidateLicenseKey(DatabaseResolver.CurrentLicense.LicenseKeyCode,
				DatabaseResolver.CurrentLicense.Username, DatabaseResolver.CurrentLicense.Email, ContextCollection.addressHandle);
			DatabaseResolver.LicenseService.ApplyLicense(license.ID, license.EffectiveMode);
			Hide();
		}

		private void WhatIsMaintenance(object sender, EventArgs e)
		{
			var result = NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(Strings.PaymentKnowledgeBaseUrl));
		}
	}
}
