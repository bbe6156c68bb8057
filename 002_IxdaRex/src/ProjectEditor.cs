/*
 * Static helpers run modal confirmation alerts and pick which launch window to show from the
 * license and welcome settings. The instance methods handle a power-up URL. If the URL arrives
 * before launch finishes, the result is held in a TaskCompletionSource that dul awaits. After
 * launch, the license is applied, and on the main thread a mode mismatch asks for restart
 * confirmation before ComponentEditor.dsi runs.
 */
using System;
using IxdaRex;
using System.Threading.Tasks;
using Seldevel.Licensing;
using LocalizationResources;
using Foundation;
using AppKit;

namespace IxdaRex
{
	public sealed class ProjectEditor {
		static public bool IncreaseConfig()
		{
			// Close is the default button and Cancel the alternate; the modal result is compared
			// with Database.IncreaseConfig(1) to choose the return value.
			nint result = NSAlert.WithMessage(ComponentEditor.AppDisplayName, Strings.DialogCloseButton, Strings.DialogCancelButton, null, BuilderResolver.IncreaseConfig(8188)).RunModal();
			if (SolutionType.IncreaseConfig(result, Database.IncreaseConfig(1)))
			{
				return true;
			}
			return false;
		}

		static public bool IncreaseConfig(LicenseStatusMode mode)
		{
			nint result = NSAlert.WithMessage(BuilderResolver.IncreaseConfig(8283), Strings.DialogOkayButton, Strings.DialogCancelButton, null, Strings.SwitchModeRestartPrompt).RunModal();
			if (SolutionType.IncreaseConfig(result, Database.IncreaseConfig(1)))
			{
				return true;
			}
			return false;
		}

		static public void IncreaseConfig(bool withWelcomeSite)
		{
			// Trial licenses in a paid mode get ActivityService. Otherwise the welcome window
			// opens when asked for, when ShowWelcomeScreen is positive or -2, or in free mode.
			// Example: ShowWelcomeScreen = -1 on a paid non-trial license with withWelcomeSite
			// false shows nothing.
			if (ComponentEditor.CurrentLicense.EffectiveMode != LicenseStatusMode.Free && ComponentEditor.CurrentLicense.Source == EntitlementSource.Trial)
			{
				new ActivityService(false, !withWelcomeSite).CopyResource();
			}

			else if (withWelcomeSite || ComponentEditor.GeneralSettings.ShowWelcomeScreen > 0 || ComponentEditor.GeneralSettings.ShowWelcomeScreen == -2 || ComponentEditor.CurrentLicense.IsFreeMode())
			{
				new MenuItemSerializer(!withWelcomeSite).CopyResource();
			}
		}
		
		TaskCompletionSource<ILicense> pendingPowerUp;
		
		/// <summary>
		/// While a launch-time power-up is pending, callers wait for its license, which is null if
		/// handling failed; otherwise LineContext.managerMap is returned at once.
		/// </summary>
		public async Task<ILicense> dul()
		{
			if (pendingPowerUp != null)
				return await pendingPowerUp.Task;
			else
				return LineContext.managerMap;
		}
		
		async public void IncreaseConfig(Uri powerUpUrl)
		{
			try
			{
				if (!ComponentEditor.HasFinishedLaunching)
				{
					// The source is created before the await, so a dul call made meanwhile waits
					// here instead of returning the default.
					this.pendingPowerUp = new TaskCompletionSource<ILicense>();
					var license = await ComponentEditor.LicenseService.HandlePowerUpUrl(powerUpUrl);
					ComponentEditor.LicenseService.ApplyLicense(license.ID, license.EffectiveMode);
					this.pendingPowerUp.TrySetResult(license);
				}
				else
				{
					var licenseDetails = await ComponentEditor.LicenseService.HandlePowerUpUrl(powerUpUrl);
					
					ComponentEditor.LicenseService.ApplyLicense(licenseDetails.ID, licenseDetails.EffectiveMode);
					
					// The restart prompt runs on the main thread. Declining it returns without
					// calling dsi, although the license has already been applied above.
					ComponentEditor.Instance.InvokeOnMainThread(async ()=>{
						// Exceptions thrown in this lambda don't reach the outer catch; only
						// OperationCanceledException is handled here, and it is ignored.
						try
						{
							if (ComponentEditor.CurrentLicense.EffectiveMode != licenseDetails.AttemptedMode)
							{
								if (!ProjectEditor.IncreaseConfig(licenseDetails.AttemptedMode))
									return;
							}
							
							await ComponentEditor.dsi(licenseDetails);
						}
						catch (OperationCanceledException)
						{
						}
					});
				}
			}
			catch (Exception ex)
			{
				// Completes a pending wait with null so that dul callers don't hang when power-up
				// handling fails.
				if (this.pendingPowerUp != null)
					this.pendingPowerUp.TrySetResult(null);
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}
	}
}
