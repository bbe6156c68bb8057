/*
 * Shows a BuilderStream window that can close itself after a countdown set by ShowWelcomeScreen.
 * When a is true and the delay is positive, a 100 ms timer updates the continue button with the
 * seconds left. The timer closes the window once the count reaches zero. A mouse click stops the
 * countdown for good, while losing key status during the countdown closes the window at once.
 */
using System;
using System.Linq;
using AppKit;
using CoreGraphics;
using Foundation;

namespace IxdaRex
{
	public sealed class MenuItemSerializer : BuilderStream
	{
		protected static DiskScope managerMap = null;
		protected override DiskScope CheckPlugin { get { return managerMap; } set { managerMap = value; } }

		NSTimer countdownTimer;
		bool countingDown;
		
		public MenuItemSerializer (bool a) : base (BuilderResolver.IncreaseConfig (8561), false)
		{
			countingDown = a;

			get_PublishReference ().DidResignKey += OnWindowResignKey;

			get_PublishReference ().LiteHtmlView.CustomTabViewHasSetup += OnCustomTagViewSetup;
			get_PublishReference ().MouseDownEvent = StopCountdown;

			if (a && DelaySeconds > 0) {
				countdownTimer = NSTimer.CreateRepeatingScheduledTimer (TimeSpan.FromMilliseconds(100.0), OnTimerTick);
			}
		}

		LiteHtmlSharp.Mac.LiteHtmlNSButton ContinueButton {
			get {
				return DockingPaneLoader.IncreaseConfig (get_PublishReference ().LiteHtmlView.ViewElements.FirstOrDefault (a => FileList.IncreaseConfig (a) != null && DockingPaneLoader.IncreaseConfig (a).ID == BuilderResolver.IncreaseConfig (8542)));
			}
		}

		int DelaySeconds {
			get {
				// A zero or negative setting gives 0, so no timer is started.
				if (ComponentEditor.GeneralSettings.ShowWelcomeScreen > 0) {
					return ComponentEditor.GeneralSettings.ShowWelcomeScreen;
				}

				return 0;
			}
		}
		
		int SecondsLeft {
			get {
				var a = DateShown.AddSeconds (DelaySeconds);

				return (int)Math.Round (RegistryService.IncreaseConfig (a, DateTime.UtcNow).TotalSeconds);
			}
		}

		void StopCountdown ()
		{
			if (countdownTimer != null) {
				countdownTimer.Invalidate ();
				countdownTimer = null;

				// Clearing countingDown makes the title show BuilderResolver string 3708 instead
				// of a number, and turns IncreaseConfig true.
				countingDown = false;
				UpdateButtonTitle ();
			}
		}

		void OnWindowResignKey (object a, EventArgs b)
		{
			try {
				// Only a running countdown closes the window when it loses key status; after
				// StopCountdown the window stays open.
				if (countdownTimer != null) {
					CloseTextFile ();
				}
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig (ex);
			}
		}

		void OnCustomTagViewSetup (LiteHtmlSharp.Mac.ICustomTagView a)
		{
			if (ContinueButton != null) {
				UpdateButtonTitle ();
			}
		}

		/// <summary>
		/// False only while the countdown runs.
		/// </summary>
		protected override bool IncreaseConfig {
			get {
				return !countingDown;
			}
		}

		void UpdateButtonTitle ()
		{
			int timeLeft = SecondsLeft;

			string seconds;
			if (countingDown && timeLeft > 0) {
				seconds = timeLeft.ToString ();
			} else {
				seconds = BuilderResolver.IncreaseConfig (3708);
			}

			ContinueButton.Title = string.Format (ContinueButton.Value, seconds);
		}

		void OnTimerTick (NSTimer a)
		{
			var control = ContinueButton;
			if (control != null) {
				UpdateButtonTitle ();
			}

			if (SecondsLeft <= 0) {
				CloseTextFile ();
			}
		}

		public override void EnableFunction ()
		{
			base.EnableFunction ();

			if (countdownTimer != null) {
				countdownTimer.Invalidate ();
				countdownTimer = null;
			}
		}
	}
}
