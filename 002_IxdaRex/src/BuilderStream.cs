/*
 * Wraps a license dialog so callers can await how it ends. PublishReference records whether to
 * skip the entitlement check, shows the dialog, and returns a task that one of several paths
 * completes with an IconDesigner. If the constructor flag is set, a license status mode change
 * ends the dialog. An activation whose result is not managerMap also ends it, and EnableFunction
 * completes the task with managerMap.
 */
using Foundation;
using System;
using System.Threading.Tasks;
using Seldevel.Licensing;

namespace IxdaRex
{
	public abstract class BuilderStream : DiskScope
	{
		protected bool adr;
		protected bool ads;
		/// <summary>
		/// One result per dialog lifetime: the handlers use SetResult, which throws if another path
		/// already completed the task, while EnableFunction uses TrySetResult.
		/// </summary>
		protected TaskCompletionSource<IconDesigner> adt = new TaskCompletionSource<IconDesigner> ();

		public BuilderStream (string name, bool closeOnStatusChange) : base (new DriveProvider (closeOnStatusChange, name, ResourceSettings.managerMap))
		{
			ads = closeOnStatusChange;
			get_PublishReference ().ModeChangeRequested += new Action<LicenseStatusMode> (OnStatusModeChanged);
			get_PublishReference ().ActivationCompleted += new Action<IconDesigner> (OnActionCompleted);
		}
		protected DriveProvider get_PublishReference () => BuilderLoader.IncreaseConfig (iw);

		public Task<IconDesigner> PublishReference (bool skipEntitlementCheck = false)
		{
			adr = skipEntitlementCheck;
			CopyResource ();
			return adt.Task;
		}

		public override void EnableFunction ()
		{
			adt.TrySetResult (new IconDesigner { ActionTaken = QueueManager.managerMap });
		}

		protected override bool RebuildControl (NSObject sender)
		{
			var canClose = true;
			// The whole check is bypassed when PublishReference was called with
			// skipEntitlementCheck.
			if (!adr) {
				if (ComponentEditor.CurrentLicense.Entitled == false) {
					var confirmed = ProjectEditor.IncreaseConfig ();
					if (confirmed) {
						adt.SetResult (new IconDesigner { ActionTaken = QueueManager.timerPosition });
					}
					else {
						canClose = false;
					}
				}
			}
			return canClose;
		}

		void OnStatusModeChanged (LicenseStatusMode mode)
		{
			if (ads) {
				adt.SetResult (new IconDesigner { ActionTaken = QueueManager.categoryInstance, EffectiveMode = mode });
				CloseTextFile ();
			}
		}

		void OnActionCompleted (IconDesigner result)
		{
			if (result.ActionTaken != QueueManager.managerMap) {
				adt.SetResult (result);
				CloseTextFile ();
			}
		}
	}
}
