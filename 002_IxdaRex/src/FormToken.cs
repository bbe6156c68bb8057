/*
 * A startup popup that can count down before continuing. When it is built with showCountDown and a
 * positive ShowWelcomeScreen setting, a repeating 100 ms timer refreshes the text of the button
 * with ID "a" and calls ShowPopup once no seconds remain. A mouse-down inside the popup stops the
 * countdown. Losing key status while the timer runs also calls ShowPopup. OrderXmlFile tears the
 * timer down.
 */
using System;
using System.Linq;
using AppKit;
using Foundation;
using LiteHtmlSharp.Mac;
using LocalizationResources;

namespace IxdaRex
{
	public sealed class FormToken : ProjectToken
	{
		private NSTimer countdownTimer;
		private bool showCountDown;

		public FormToken(bool showCountDown) : base("Startup", false)
		{
			this.showCountDown = showCountDown;
			Popup.DidResignKey += Popup_DidResignKey;
			Popup.LiteHtmlView.CustomTagViewHasSetup += LiteHtmlView_CustomTagViewHasSetup;
			Popup.MouseDownEvent = StopCountdown;
			// A setting of zero or below gives no timer, so no countdown runs even when one was
			// requested.
			if (showCountDown)
				if (StartupInterval > 0)
					countdownTimer = NSTimer.CreateRepeatingScheduledTimer(TimeSpan.FromMilliseconds(100), t_Tick);
		}

		protected override bool ShowDontShowAgain
		{
			get { return !showCountDown; }
		}

		private LiteHtmlNSButton RemoteCounter
		{
			get
			{
				// The button is looked up by ID on each access and is null until the custom tag
				// view exists, hence the null checks before ShowTimeLeft.
				return Popup.LiteHtmlView.ViewElements
					.FirstOrDefault(y => y is LiteHtmlNSButton && ((LiteHtmlNSButton)y).ID == "a") as LiteHtmlNSButton;
			}
		}

		private int StartupInterval
		{
			get
			{
				return DatabaseResolver.GeneralSettings.ShowWelcomeScreen > 0
					? DatabaseResolver.GeneralSettings.ShowWelcomeScreen
					: 0;
			}
		}

		private int SecondsRemaining
		{
			get
			{
				var from = DateShown;
				var ctrDelay = from.AddSeconds(StartupInterval);
				var timeRemaining = ctrDelay - DateTime.UtcNow;
				// With a 10-second interval checked 4.6 seconds after DateShown, this gives 5.4,
				// which rounds to 5.
				return (int)Math.Round(timeRemaining.TotalSeconds);
			}
		}

		/// <summary>
		/// Being static, this value is shared by every FormToken, apart from PathType's own field.
		/// </summary>
		protected static VectorLayout sharedContext = null;

		protected override VectorLayout WelcomeContext
		{
			get { return sharedContext; }
			set { sharedContext = value; }
		}

		private void Popup_DidResignKey(object sender, EventArgs e)
		{
			if (countdownTimer != null)
			{
				ShowPopup();
			}
		}

		private void LiteHtmlView_CustomTagViewHasSetup(ICustomTagView t)
		{
			if (RemoteCounter != null)
			{
				ShowTimeLeft();
			}
		}

		private void StopCountdown()
		{
			if (countdownTimer != null)
			{
				countdownTimer.Invalidate();
				countdownTimer = null;
				// Clearing the flag makes the button show the continue-now text and turns on the
				// don't-show-again option.
				showCountDown = false;
				ShowTimeLeft();
			}
		}

		private void ShowTimeLeft()
		{
			var secondsRemaining = SecondsRemaining;
			var counter = showCountDown && secondsRemaining > 0
				? secondsRemaining.ToString()
				: Strings.StartupAutoContinueNow;

			// The button's Value is the format template, and its placeholder receives the seconds
			// or the continue-now text.
			RemoteCounter.Title = string.Format(RemoteCounter.Value, counter);
		}

		private void t_Tick(NSTimer t)
		{
			if (RemoteCounter != null)
				ShowTimeLeft();

			if (SecondsRemaining <= 0)
			{
				ShowPopup();
			}
		}

		public override void OrderXmlFile()
		{
			base.OrderXmlFile();
			if (countdownTimer != null)
			{
				countdownTimer.Invalidate();
				countdownTimer = null;
			}
		}
	}
}
