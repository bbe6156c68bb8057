/*
 * Shows a license revalidation window. On the matching command, the stored key code, username and
 * email are validated again, the result goes to adt, and the window closes.
 */
using System;
using System.Runtime.CompilerServices;
using Seldevel.Licensing;

namespace IxdaRex
{
	public sealed class Command : BuilderStream
	{
		public Command () : base (BuilderResolver.IncreaseConfig (8638), true)
		{
			get_PublishReference ().CommandClick = OnCommandClick;
		}

		protected static DiskScope managerMap = null;
		protected override DiskScope CheckPlugin { get { return managerMap; } set { managerMap = value; } }

		bool OnCommandClick (string a)
		{
			if (a == BuilderResolver.IncreaseConfig (8615)) {
				RevalidateLicense ();
				return true;
			}

			return false;
		}

		async void RevalidateLicense ()
		{
			// Email is passed here, whereas the entry window passes null.
			var license = await ComponentEditor.LicenseService.ValidateLicenseKey (ComponentEditor.CurrentLicense.LicenseKeyCode, ComponentEditor.CurrentLicense.Username, ComponentEditor.CurrentLicense.Email, MethodEditor.managerMap);

			adt.TrySetResult (new IconDesigner() { ActionTaken = QueueManager.captionHandle, NewLicense = license });
			CloseTextFile ();
		}
	}
}
