/*
 * License entry screen built on ProjectToken. The constructor routes Enter in either field, and a
 * matching command click, to ApplyLicense, and fills the fields from a current license that is
 * entitled and not in free mode. ApplyLicense requires both fields and an applicable key, and
 * shows a message under the offending field when a check fails. It then validates the key and
 * either completes the base task (licenseFree) or applies the license and calls ReplaceSolution.
 */
using System;
using AppKit;
using System.Linq;
using System.Threading.Tasks;
using Seldevel.ExceptionManagement;
using Seldevel.Licensing;
using Seldevel.Settings;

namespace IxdaRex
{
	public sealed class ToolbarSite : ProjectToken
	{
		public ToolbarSite(bool licenseFree) : base (ContextTree.ReplaceRegistry(6150), licenseFree)
		{
			HtmlWindow.CommandClick = OnCommandClick;
			UsernameField.BecomeFirstResponder();
			UsernameField.Activated += OnActivated;
			KeyCodeField.Activated += OnActivated;

			if (!DatabaseResolver.CurrentLicense.IsFreeMode())
			{
				if (DatabaseResolver.CurrentLicense.Entitled)
				{
					// The username is filled in only when a key code was also present.
					if (!string.IsNullOrEmpty(DatabaseResolver.CurrentLicense.LicenseKeyCode))
					{
						KeyCodeField.StringValue = DatabaseResolver.CurrentLicense.LicenseKeyCode;
						if (!string.IsNullOrEmpty(DatabaseResolver.CurrentLicense.Username))
						{
							UsernameField.StringValue = DatabaseResolver.CurrentLicense.Username;
						}
					}
				}
			}
		}

		/// <summary>
		/// Static, so every ToolbarSite shares one BuildDomain value.
		/// </summary>
		protected static VectorLayout addressHandle = null;

		protected override VectorLayout BuildDomain
		{
			get
			{
				return ToolbarSite.addressHandle;
			}

			set
			{
				ToolbarSite.addressHandle = value;
			}
		}

		/// <summary>
		/// Both fields are looked up on each access: the first element whose tag matches
		/// ContextTree.ReplaceRegistry(6137), and the last matching 6244; First and Last throw when
		/// nothing matches.
		/// </summary>
		NSTextField UsernameField => VectorService.ReplaceRegistry(HtmlWindow.LiteHtmlView.ViewElements.First(it => it.TagName == ContextTree.ReplaceRegistry(6137)));
		NSTextField KeyCodeField => VectorService.ReplaceRegistry(HtmlWindow.LiteHtmlView.ViewElements.Last(it => it.TagName == ContextTree.ReplaceRegistry(6244)));

		void OnActivated(object sender, EventArgs e)
		{
			ApplyLicense();
		}

		bool OnCommandClick(string command)
		{
			// Compares with the same ContextTree.ReplaceRegistry(6137) value that the username
			// field lookup uses.
			if ((command != null) && LineDesigner.ReplaceRegistry(command, ContextTree.ReplaceRegistry(6137)))
			{
				ApplyLicense();
				return true;
			}

			return false;
		}

		async void ApplyLicense()
		{
			try
			{
				var username = UsernameField.StringValue;
				// Each failed check focuses the field and shows a message at the horizontal middle
				// of its screen rect, at the bottom edge or at mid-height for key errors, then
				// returns without applying anything.
				if (string.IsNullOrWhiteSpace(username))
				{
					UsernameField.BecomeFirstResponder();
					var fieldRect = UsernameField.ConvertRectToView(UsernameField.Bounds, DriveFactory.addressHandle);
					var screenRect = HtmlWindow.ConvertRectToScreen(fieldRect);
					ToolbarToken.ReplaceRegistry(LocalizationResources.Strings.LicenseEntryUsernameRequired, new CoreGraphics.CGPoint(CoreGraphics.RectangleFExtensions.GetMidX(screenRect), screenRect.Bottom));
					return;
				}

				var keyCode = KeyCodeField.StringValue;
				if (string.IsNullOrWhiteSpace(keyCode))
				{
					KeyCodeField.BecomeFirstResponder();
					var fieldRect = KeyCodeField.ConvertRectToView(KeyCodeField.Bounds, DriveFactory.addressHandle);
					var screenRect = HtmlWindow.ConvertRectToScreen(fieldRect);
					ToolbarToken.ReplaceRegistry(LocalizationResources.Strings.LicenseEntryKeycodeRequired, new CoreGraphics.CGPoint(CoreGraphics.RectangleFExtensions.GetMidX(screenRect), screenRect.Bottom));
					return;
				}

				var keyInfo = default(CommandManager);
				var errorMessage = default(string);
				if (!DatabaseResolver.LicenseService.CanApplyLicenseKey(keyCode, out keyInfo, out errorMessage))
				{
					KeyCodeField.BecomeFirstResponder();
					var fieldRect = KeyCodeField.ConvertRectToView(KeyCodeField.Bounds, DriveFactory.addressHandle);
					var screenRect = HtmlWindow.ConvertRectToScreen(fieldRect);
					ToolbarToken.ReplaceRegistry(errorMessage, new CoreGraphics.CGPoint(CoreGraphics.RectangleFExtensions.GetMidX(screenRect), (screenRect.Bottom - screenRect.Height / 2)));
					return;
				}

				// Reached only after CanApplyLicenseKey succeeds; resets HideMaintReminderTill and
				// saves the client settings before the server validation runs.
				DatabaseResolver.GeneralSettings.HideMaintReminderTill = default(DateTime);
				DatabaseResolver.SettingStorage.SaveClientSettings(DatabaseResolver.SettingStorage.GetClientSettings());

				var cancellation = new System.Threading.CancellationTokenSource();
				var validated = await DatabaseResolver.LicenseService.ValidateLicenseKey(keyCode, username, null, ContextCollection.addressHandle);
				ILicense license = validated;
				if (license.ExceptionBundle != null)
				{
					// A validation error stops the flow only when keyInfo.JoinNode is true;
					// otherwise the returned license goes on to be applied.
					if (keyInfo.JoinNode)
					{
						var message = license.ExceptionBundle.ShortDisplayMessage;
						var alert = NSAlert.WithMessage(message, LocalizationResources.Strings.DialogOkayButton, alternate: null, other: null, informativeText: LocalizationResources.Strings.LicenseServerCheckRequired);
						alert.BeginSheet(HtmlWindow);
						return;
					}
				}

				var apply = true;
				var mode = license.AttemptedMode;
				// Changing the effective mode needs Form.ReplaceRegistry to agree; a refusal
				// leaves apply false, so nothing is applied.
				if (DatabaseResolver.CurrentLicense.EffectiveMode != license.AttemptedMode)
				{
					if (Form.ReplaceRegistry(license.AttemptedMode))
					{
						var attemptedMode = license.AttemptedMode;
						mode = attemptedMode;
					}

					else
					{
						apply = false;
					}
				}

				if (apply)
				{
					// With licenseFree set, the license and mode go back to the caller through the
					// base task instead of being applied here.
					if (licenseFree)
					{
						var result = new VectorInfo()
						{
							ActionTaken = AssemblySet.containerCount,
							NewLicense = license,
							EffectiveMode = mode
						};

						TaskCompletionSource.TrySetResult(result);
					}

					else
					{
						license.Apply(mode);
						ReplaceSolution();
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception, including one from the awaited validation, is reported here
				// instead of escaping the async void method.
				DriveProvider.Instance.ReplaceRegistry(ex, false, HtmlWindow, null, null);
			}
		}
	}
}
