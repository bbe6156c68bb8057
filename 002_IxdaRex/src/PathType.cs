/*
 * A popup for an expired startup period. Its "continue-free" link revalidates the current license,
 * then completes the base completion source with ContinueTimedOut and the new license before
 * calling ShowPopup.
 */
using Foundation;

namespace IxdaRex
{
	public sealed class PathType : ProjectToken
	{
		public PathType() : base("StartupExpired", true)
		{
			Popup.CommandClick = HandleCommandClick;
		}

		protected static VectorLayout sharedContext = null;

		protected override VectorLayout WelcomeContext
		{
			get { return sharedContext; }
			set { sharedContext = value; }
		}

		/// <summary>
		/// Returns true only for "continue-free", marking the click handled; null and every other
		/// href return false.
		/// </summary>
		private bool HandleCommandClick(string href)
		{
			if (href != null)
				switch (href)
				{
					case "continue-free":
						RegisterForLater();
						return true;
				}
			return false;
		}

		private async void RegisterForLater()
		{
			var license = await ComponentEditor.LicenseService.ValidateLicenseKey(ComponentEditor.CurrentLicense.LicenseKeyCode,
				ComponentEditor.CurrentLicense.Username, ComponentEditor.CurrentLicense.Email, ContextCollection.addressHandle);
			completionSource.TrySetResult(new VectorInfo
			{
				ActionTaken = AssemblySet.ContinueTimedOut,
				NewLicense = license
			});
			ShowPopup();
		}
	}
}
