/*
 * Shows a BuilderStream window whose continue button can hold off closing. When b is true, the
 * window starts without a close control. A repeating 100 ms timer then refreshes the button title
 * with the seconds left until ten seconds after DateShown. Once that count reaches zero, the timer
 * stops and the close control is restored.
 */
using System;
using System.Linq;
using AppKit;
using Foundation;

namespace IxdaRex
{
	public sealed class ActivityService : BuilderStream
	{
		protected static DiskScope managerMap = null;
		/// <summary>
		/// Backed by a static field, so all ActivityService instances share one CheckPlugin value,
		/// kept apart from the other subclasses' own slots.
		/// </summary>
		protected override DiskScope CheckPlugin { get { return managerMap; } set { managerMap = value; } }

		NSTimer closeDelayTimer;
		bool delayClose;
		
		public ActivityService (bool a, bool b) : base (BuilderResolver.IncreaseConfig (8590), a)
		{
			delayClose = b;

			get_PublishReference ().LiteHtmlView.CustomTabViewHasSetup += OnCustomTagViewSetup;

			if (b) {
				get_PublishReference ().StyleMask = NSWindowStyle.Titled;
				closeDelayTimer = NSTimer.CreateRepeatingScheduledTimer (TimeSpan.FromMilliseconds (100.0), OnTimerTick);
			}
		}

		LiteHtmlSharp.Mac.LiteHtmlNSButton ContinueButton {
			get {
				return DockingPaneLoader.IncreaseConfig (get_PublishReference ().LiteHtmlView.ViewElements.FirstOrDefault (a => FileList.IncreaseConfig (a) != null && DockingPaneLoader.IncreaseConfig (a).ID == BuilderResolver.IncreaseConfig (8542)));
			}
		}
		
		int SecondsLeft {
			get {
				return (int)Math.Round (RegistryService.IncreaseConfig (DateShown.AddSeconds (10.0), DateTime.UtcNow).TotalSeconds);
			}
		}

		void OnCustomTagViewSetup (LiteHtmlSharp.Mac.ICustomTagView a)
		{
			if (ContinueButton != null) {
				UpdateButtonTitle ();
			}
		}
		
		void UpdateButtonTitle ()
		{
			int timeLeft = SecondsLeft;

			string time;
			if (delayClose && timeLeft > 0) {
				time = timeLeft.ToString ();
			}
			else {
				time = BuilderResolver.IncreaseConfig (3708);
			}

			// ContinueButton.Value is used as the format string, so it needs a {0} slot. Callers
			// check that the button is not null before calling.
			ContinueButton.Title = string.Format (ContinueButton.Value, time);
		}
		
		void OnTimerTick (NSTimer a)
		{
			if (ContinueButton != null) {
				UpdateButtonTitle ();
			}

			if (SecondsLeft <= 0) {
				get_PublishReference ().StyleMask = NSWindowStyle.Titled | NSWindowStyle.Closable;
				closeDelayTimer.Invalidate ();
			}
		}

		public override void EnableFunction ()
		{
			base.EnableFunction ();
			if (closeDelayTimer != null) {
				closeDelayTimer.Invalidate ();
				closeDelayTimer = null;
			}
		}
	}
}
