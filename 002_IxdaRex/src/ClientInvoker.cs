/*
 * Runs a license entry window with a username field and a key field, and applies the key the user
 * enters. Pressing Enter in either field, or a command matching BuilderResolver string 8773, runs
 * ApplyLicense. ApplyLicense checks both fields and the key locally, showing a help tag under the
 * field at fault, before awaiting validation. Depending on ads, the validated license is either
 * passed to adt as an IconDesigner result or applied directly and the window closed. The fields
 * are prefilled when the current license is entitled and not in free mode.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using AppKit;
using CoreGraphics;
using Seldevel.Licensing;

namespace IxdaRex
{
	public sealed partial class ClientInvoker : BuilderStream
	{
		public ClientInvoker (bool a) : base (BuilderResolver.IncreaseConfig (8786), a)
		{
			get_PublishReference ().CommandClick = OnCommandClick;

			var firstResponder = UsernameField.BecomeFirstResponder ();

			UsernameField.Activated += OnFieldActivated;
			KeyField.Activated += OnFieldActivated;

			if (ComponentEditor.CurrentLicense.IsFreeMode () == false && ComponentEditor.CurrentLicense.Entitled == true) {
				// The username is copied only when a key code is present, so a stored username on
				// its own leaves both fields empty.
				if (!string.IsNullOrEmpty (ComponentEditor.CurrentLicense.LicenseKeyCode)) {
					KeyField.StringValue = ComponentEditor.CurrentLicense.LicenseKeyCode;

					if (!string.IsNullOrEmpty (ComponentEditor.CurrentLicense.Username)) {
						UsernameField.StringValue = ComponentEditor.CurrentLicense.Username;
					}
				}
			}
		}

		protected static DiskScope managerMap = null;
		protected override DiskScope CheckPlugin { get { return managerMap; } set { managerMap = value; } }

		NSTextField UsernameField {
			get {
				// UsernameField is the first NSTextField among the view elements and KeyField is
				// the last. With a single text field, both refer to the same field. First and Last
				// throw when there is none.
				return SolutionDesigner.IncreaseConfig (get_PublishReference ().LiteHtmlView.ViewElements.First (PublishReference));
			}
		}

		NSTextField KeyField {
			get {
				return SolutionDesigner.IncreaseConfig (get_PublishReference ().LiteHtmlView.ViewElements.Last (DeployCommand));
			}
		}

		static bool PublishReference (AppKit.NSView a)
		{
			return a is NSTextField;
		}

		static bool DeployCommand (AppKit.NSView a)
		{
			return a is NSTextField;
		}

		void OnFieldActivated (object a, EventArgs b)
		{
			try {
				ApplyLicense ();
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig (ex);
			}
		}

		bool OnCommandClick (string a)
		{
			if (a == BuilderResolver.IncreaseConfig (8773)) {
				ApplyLicense ();
				return true;
			}

			return false;
		}

		async void ApplyLicense ()
		{
			string message;
			PcitureToken c;

			try {
				if (string.IsNullOrWhiteSpace(UsernameField.StringValue) == true) {
					UsernameField.BecomeFirstResponder ();
					var rect = UsernameField.ConvertRectToView (UsernameField.Bounds, null);
					var escapedRect = get_PublishReference ().ConvertRectToScreen (rect);
					// The help tag is anchored at the horizontal middle of the field's Bottom
					// edge, in screen coordinates.
					var location = new CGPoint (escapedRect.GetMidX(), escapedRect.Bottom);
					StoreStack.IncreaseConfig(LocalizationResources.Strings.LicenseEntryUsernameRequired, location);
					return;
				}

				var keycode = KeyField.StringValue;
				if (string.IsNullOrWhiteSpace (keycode) == true) {
					var b = KeyField.BecomeFirstResponder ();
					var rect = KeyField.ConvertRectToView (KeyField.Bounds, null);
					var escapedRect = get_PublishReference ().ConvertRectToScreen (rect);
					var location = new CGPoint (escapedRect.GetMidX(), escapedRect.Bottom);
					StoreStack.IncreaseConfig(LocalizationResources.Strings.LicenseEntryKeycodeRequired, location);
					return;
				}

				if (!ComponentEditor.LicenseService.CanApplyLicenseKey(keycode, out c, out message)) {
					var b = KeyField.BecomeFirstResponder ();
					var rect = KeyField.ConvertRectToView (KeyField.Bounds, null);
					var escapedRect = get_PublishReference ().ConvertRectToScreen (rect);
					// This tag sits twice the field's height lower than the other anchors; for a
					// 22-point field that is 44 points.
					var location = new CGPoint (escapedRect.GetMidX (), escapedRect.Bottom - escapedRect.Height * 2);
					StoreStack.IncreaseConfig (message, location);
					return;
				}

				var cancellation = new CancellationTokenSource ();

				var license = await ComponentEditor.LicenseService.ValidateLicenseKey (keycode, UsernameField.StringValue, null, MethodEditor.managerMap);

				if (license.ExceptionBundle != null) {
					// A failed validation stops here only when the local check asked for a server
					// check. Otherwise the flow carries on with the returned license.
					if (c.ServerCheckRequired) {								
						var window = license.ExceptionBundle.ShortDisplayMessage;

						var alert = NSAlert.WithMessage (window, LocalizationResources.Strings.DialogOkayButton, null, null, LocalizationResources.Strings.LicenseServerCheckRequired);
						alert.BeginSheet (get_PublishReference ());

						return;
					}
				}

				bool attemptedModeAvailable = true;
				LicenseStatusMode attemptedMode = license.AttemptedMode;
				// When the attempted mode differs from the current effective mode,
				// ProjectEditor.IncreaseConfig decides whether it is available. If it is not,
				// nothing is applied and the window stays open.
				if (ComponentEditor.CurrentLicense.EffectiveMode != license.AttemptedMode) {
					if (ProjectEditor.IncreaseConfig (license.AttemptedMode)) {
						attemptedMode = license.AttemptedMode;
					} else {
						attemptedModeAvailable = false;
					}
				}

				if (attemptedModeAvailable) {
					if (ads) {
						var result = new IconDesigner() {
							ActionTaken = QueueManager.captionHandle,
							NewLicense = license,
							EffectiveMode = attemptedMode
						};

						adt.SetResult (result);
					} else {
						license.Apply (attemptedMode);
						CloseTextFile ();
					}
				}
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig (ex, false, get_PublishReference (), null, null);
			}
		}
	}
}
