using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Remoting;
using Seldevel.Licensing;

namespace IxdaRex
{
	public sealed class VectorEditor : RemotableService, ILicenseService, IDisposable
	{
		private PaneConverter currentLicense;
		private ReferenceLayout licenseStore;
		private StoreHelper clientSettings;
		private int consecutiveErrors;
		private DateTime lastRequestTime;
		private AssistantManager scheduler = new AssistantManager();
		private DeploymentInfo licenseDeployment = new XmlFileSet();
		private DriveInvoker reminderProviders = new DriveInvoker();
		private bool runMaintenanceCheck = true;
		public TimeSpan cpb = TimeSpan.FromSeconds(7);

		public AssistantManager Scheduler
		{
			get
			{
				return scheduler;
			}
			private set
			{
				scheduler = value;
			}
		}

		private Dictionary<string, PaneConverter> registeredLicenses = new Dictionary<string, PaneConverter>();

		public VectorEditor(ReferenceLayout options, IServerTransport serverTransport = null)
			: base(serverTransport, BuilderResolver.IncreaseConfig(1978), true)
		{
			Scheduler.ErrorOccurred += OnSchedulerError;

			licenseStore = options;

			// Add all the providers
			if (options.Plugins != null)
			{
				foreach (var provider in options.Plugins)
				{
					reminderProviders.IncreaseConfig(provider);
				}
			}

			// Need an active license object right away for pending success messages
			currentLicense = new PaneConverter(this);
			// The machine ID is set at once, so even the placeholder license used before any
			// validation carries it.
			currentLicense.MachineID = QueueSet.Identifier;

			// Every local apply is forwarded to RemoteLicenseApplied through OnLicenseApplied.
			LicenseApplied += OnLicenseApplied;
		}

		#region Events

		public event Action<Exception> ErrorOccurred;

		public event MemoryLoader LicenseApplied;

		public event MemoryLoader RemoteLicenseApplied;

		public event ReferenceConverter LicenseRegistered;

		#endregion

		#region State

		public bool HasRecentErrors
		{
			get
			{
				return consecutiveErrors > 0;
			}
		}

		public LicenseStatusMode CurrentMode
		{
			get
			{
				return currentLicense.EffectiveMode;
			}
		}

		public DriveInvoker ReminderProviders
		{
			get
			{
				// When the maintenance check is turned off, callers get null instead of the
				// providers.
				return runMaintenanceCheck ? reminderProviders : null;
			}
		}

		public StoreHelper Settings
		{
			get
			{
				if (clientSettings == null)
				{
					clientSettings = licenseStore.LoadSettings();
					if (clientSettings == null)
					{
						clientSettings = new StoreHelper();
					}
				}
				return clientSettings;
			}
		}

		public LicenseStatusMode StoredMode
		{
			get
			{
				if (clientSettings == null)
				{
					clientSettings = licenseStore.LoadSettings();
				}
				// Unlike Settings, this getter does not fall back to a new StoreHelper when the
				// store returns null.
				return clientSettings.licenseStatus;
			}
		}

		private void OnLicenseApplied(ILicense license)
		{
			RemoteLicenseApplied?.Invoke(license);
		}

		#endregion

		/// <summary>
		/// Replaces the deployment used to reach the license service.
		/// </summary>
		public void IncreaseConfig(DeploymentInfo deployment)
		{
			licenseDeployment = deployment;
		}

		#region License management

		/// <summary>
		/// Tells the client whether or not to run the maintenance check.
		/// </summary>
		public void RebuildControl(bool a)
		{
			runMaintenanceCheck = a;
		}

		public void IncreaseConfig(string manager)
		{
			PaneConverter.managerMap = manager;
		}

		public void IncreaseConfig(EditorProvider provider)
		{
			reminderProviders.IncreaseConfig(provider);
		}

		/// <summary>
		/// This method takes a license key and determines whether or not it's a valid format.  If the
		/// method returns false, then the licenseKey string is not a valid product key.
		/// </summary>
		public bool CanApplyLicenseKey(string licenseKey, out PcitureToken parsedKey, out string error)
		{
			return PaneConverter.IncreaseConfig(licenseKey, out parsedKey, out error);
		}

		/// <summary>
		/// Returns an ILicense object that represents the current state of the licensing system.
		/// </summary>
		/// <returns></returns>
		public ILicense GetCurrent()
		{
			return currentLicense;
		}

		/// <summary>
		/// Returns a remote representation of the current state of the licensing system to clients.
		/// </summary>
		public ILicense dzk()
		{
			return new RemoteLicense(currentLicense);
		}

		/// <summary>
		/// Handles power-up URLs that carry a license key and a user name.
		/// </summary>
		/// <returns>A license object represent the license in effect</returns>
		public async Task<ILicense> HandlePowerUpUrl(Uri uri)
		{
			// 1. Parse the URL
			var queryKeys = AssemblyType.IncreaseConfig(uri.Query);
			var key = queryKeys[BuilderResolver.IncreaseConfig(90073)];
			string username = queryKeys[BuilderResolver.IncreaseConfig(106075)];

			if (ToolbarDictionary.IncreaseConfig(uri.Host, BuilderResolver.IncreaseConfig(8110)) || key == null || username == null)
			{
				throw new ArgumentException(BuilderResolver.IncreaseConfig(106084));
			}

			return await ValidateLicenseKey(
				licenseKey: key,
				username: username,
				email: null,
				overuseOverride: MethodEditor.managerMap);
		}

		/// <summary>
		/// Tells the client to switch into a mode, and store that choice going forward.
		/// </summary>
		public void CopyResource(LicenseStatusMode mode)
		{
			// clientSettings is only set once Settings or StoredMode has been read, so calling
			// this first fails.
			clientSettings.licenseStatus = mode;
			licenseStore.SaveSettings(clientSettings);
		}

		/// <summary>
		/// Returns the registered license with the supplied ID, or throws if there is none.
		/// </summary>
		private PaneConverter GetRegisteredLicense(string licenseID)
		{
			PaneConverter license;
			// Lookups throw instead of returning null, so every per-ID operation fails loudly for
			// an unknown ID.
			if (!registeredLicenses.TryGetValue(licenseID, out license))
			{
				throw new Exception(ConfigSet.IncreaseConfig(BuilderResolver.IncreaseConfig(105983), licenseID));
			}
			return license;
		}

		public void ContinueOveruse(string licenseID)
		{
			PaneConverter license = GetRegisteredLicense(licenseID);
			license.ContinueOveruse();
		}

		/// <summary>
		/// Refreshes the registered license with the supplied ID from the server.
		/// </summary>
		public void RefreshFromServer(string licenseID)
		{
			PaneConverter license = GetRegisteredLicense(licenseID);
			license.RefreshFromServer();
		}

		/// <summary>
		/// Applies the registered license with the supplied ID and license mode.
		/// </summary>
		public void ApplyLicense(string licenseID, LicenseStatusMode mode)
		{
			PaneConverter license = GetRegisteredLicense(licenseID);
			// The default mode means use the stored mode, so Settings is read here and
			// clientSettings is loaded before it is saved below.
			if (mode == default(LicenseStatusMode))
			{
				mode = Settings.licenseStatus;
			}
			license.RebuildControl(mode);
			currentLicense = license;
			// This saves the settings object as it stands. ApplyLicense itself does not write the
			// chosen mode into clientSettings.
			licenseStore.SaveSettings(clientSettings);
			if (LicenseApplied != null)
			{
				LicenseApplied(license);
			}
		}

		/// <summary>
		/// Applies the registered license with the supplied ID and license mode on the next restart.
		/// </summary>
		public void ApplyLicenseOnRestart(string licenseID, LicenseStatusMode mode)
		{
			PaneConverter license;
			if (!registeredLicenses.TryGetValue(licenseID, out license))
			{
				throw new Exception(ConfigSet.IncreaseConfig(BuilderResolver.IncreaseConfig(105983), licenseID));
			}
			license.CopyResource(mode);
			licenseStore.SaveSettings(clientSettings);
		}

		public ILicense ChangeEffectiveMode(LicenseStatusMode mode)
		{
			currentLicense.Apply(mode);
			return currentLicense;
		}

		/// <summary>
		/// Validates the current license as it was read from storage.
		/// </summary>
		public ILicense ValidateLicense()
		{
			// Each call creates a new license from storage and leaves currentLicense unchanged.
			var C = new PaneConverter(this);
			C.EnableFunction();
			return C;
		}

		/// <summary>
		/// Validates a license key and announces the resulting license.
		/// </summary>
		public async void RebuildControl(string keyString, string username, string email)
		{
			var license = await ValidateLicenseKey(keyString, username, email, MethodEditor.managerMap);
			// This is async void, so failures in validation are not returned to the caller.
			IncreaseConfig(license);
		}

		#endregion

		#region License validation

		/// <summary>
		/// Validates a license key.  The key is trimmed and upper-cased first; keys with an invalid format or for the
		/// wrong product are returned right away as the local license.
		/// 
		/// Otherwise the license service is asked.  For an entitled key the local license is returned if the service
		/// takes longer than two seconds, and a bundle license arriving later is still registered.
		/// </summary>
		public async Task<ILicense> ValidateLicenseKey(string licenseKey, string username, string email, string overuseOverride)
		{
			if (licenseKey == null)
			{
				licenseKey = string.Empty;
			}
			else
			{
				// Keys are normalised before any check, so keys differing only in case or
				// surrounding whitespace validate the same way. A null key becomes an empty string
				// and goes through the same local format check.
				licenseKey = licenseKey.Trim().ToUpper();
			}

			ILicense result = LineContext.managerMap;
			var pending = new PaneConverter(this);
			pending.CopyResource(licenseKey, username);
			if (pending.InvalidReason == InvalidReason.InvalidKeyString || pending.InvalidReason == InvalidReason.WrongProduct)
			{
				return pending;
			}

			var remoteTask = RequestLicense(licenseKey, username, email, overuseOverride);
			if (pending.Entitled)
			{
				// Only entitled keys get the two-second race. A key that is not entitled always
				// waits for the service reply, however long it takes.
				var timeout = Task.Delay(TimeSpan.FromSeconds(2));
				var finished = await Task.WhenAny(remoteTask, timeout);
				if (finished == timeout)
				{
					// The service request keeps running after the timeout. A bundle license that
					// arrives later is still announced through LicenseRegistered, even though the
					// caller already has the local license.
					RegisterIfBundle(remoteTask);
					result = pending;
				}
			}

			// A non-null result here means the timeout won, or the starting value from
			// LineContext.managerMap was itself non-null. In either case the remote task is not
			// awaited.
			if (result != null)
			{
				return result;
			}

			result = await remoteTask;
			// Only a bundle license from the service is returned as-is. Any other reply is folded
			// into the local license by copying its ExceptionBundle, so the caller keeps the
			// locally parsed key and user.
			if (result.Source != EntitlementSource.Bundle)
			{
				pending.ExceptionBundle = result.ExceptionBundle;
				result = pending;
			}
			return result;
		}

		/// <summary>
		/// Asks the license service for the license and stores the result in a new local license.  Errors are
		/// recorded on the returned license instead of being thrown.
		/// </summary>
		private async Task<ILicense> RequestLicense(string licenceKey, string username, string email, string overuseOverride = null)
		{
			var license = new PaneConverter(this);
			license.MachineID = QueueSet.Identifier;

			try
			{
				var response = await IncreaseConfig(licenceKey, username, email, false, overuseOverride);
				if (response != null)
				{
					license.IncreaseConfig(response, licenceKey, username);
				}
			}
			catch (Exception ex)
			{
				// ErrorOccurred is raised only when ContextType.IncreaseConfig returns null for
				// the exception. The exception is recorded on the returned license either way, so
				// callers of RequestLicense never see it thrown.
				if (ContextType.IncreaseConfig(ex) == null)
				{
					// ErrorOccurred is invoked without a null check, so this throws if nothing has
					// subscribed.
					ErrorOccurred(ex);
				}
				license.IncreaseConfig(ex);
			}
			return license;
		}

		/// <summary>
		/// Register the bundle license locally on the client so it can be used for entitlements everywhere.
		/// </summary>
		private async void RegisterIfBundle(Task<ILicense> licenseTask)
		{
			var licensePtr = await licenseTask;
			if (licensePtr.Source == EntitlementSource.Bundle)
			{
				IncreaseConfig(licensePtr);
			}
		}

		/// <summary>
		/// Sends a license request to the license service, keeping requests at least cpb apart, and parses the reply.
		/// </summary>
		public async Task<MenuService> IncreaseConfig(string licenseString, string username, string email, bool returnJSON, string overuseOverride = null)
		{
			var other = new Dictionary<string, string>();
			other[BuilderResolver.IncreaseConfig(8093)] = username;
			other[BuilderResolver.IncreaseConfig(106133)] = licenseString;
			other[BuilderResolver.IncreaseConfig(106148)] = QueueSet.Identifier;
			other[BuilderResolver.IncreaseConfig(10554)] = QueueSet.About.FullVersion;
			other[BuilderResolver.IncreaseConfig(106165)] = ConfigSet.IncreaseConfig(BuilderResolver.IncreaseConfig(106172), QueueSet.About.Platform);
			other[BuilderResolver.IncreaseConfig(102170)] = email;
			if (!string.IsNullOrEmpty(overuseOverride))
			{
				// The overuse flag is sent under a caller-chosen field name, and only when that
				// name is non-empty.
				other[overuseOverride] = BuilderResolver.IncreaseConfig(10580);
			}

			if (!returnJSON)
			{
				// The extra field is left out when returnJSON is true.
				other[BuilderResolver.IncreaseConfig(106197)] = TextFileFactory.IncreaseConfig(QueueSet.MachineName, BuilderResolver.IncreaseConfig(78250), QueueSet.Username);
			}

			string licenseJson = string.Empty;

			try
			{
				// The time since the previous request is compared with cpb, seven seconds by
				// default. A request made three seconds after the last one waits the remaining
				// four before it is sent.
				var minuteInterval = RegistryService.IncreaseConfig(DateTime.UtcNow, lastRequestTime);

				// Wait out the rest of the minimum interval between requests.
				if (MemorySettings.IncreaseConfig(minuteInterval, cpb))
				{
					var offset = ConnectionOptions.IncreaseConfig(cpb, minuteInterval);
					await Task.Delay(offset);
				}

				// The timestamp is taken before the send, so the spacing is measured between
				// request starts, not between replies.
				lastRequestTime = DateTime.UtcNow;

				licenseJson = await licenseDeployment.IncreaseConfig(other);

				// Reset error count if server request worked
				consecutiveErrors = 0;
			}
			catch (Exception ex)
			{
				// Note the error
				var errorValue = ex;
				// consecutiveErrors drives both HasRecentErrors and the retry delay in
				// IncreaseConfig(DateTime).
				consecutiveErrors++;

				// Avoid multiple parallel requests having compounded delays
				await Task.Delay(TimeSpan.FromMilliseconds(10));

				// And passing it along to the caller
				throw new DockingPane(errorValue);
			}

			var license = MenuService.IncreaseConfig(licenseJson, PaneConverter.managerMap, true);

			return license;
		}

		/// <summary>
		///
		///     Specify maintenance reminder options manually.
		/// 
		/// </summary>
		public void SetMaintenanceReminder(MaintenanceReminderMode mode, DateTime? date)
		{
			var client = licenseStore.LoadSettings();
			client.maintenanceMode = mode;
			client.maintenanceExpiryDate = date;
			licenseStore.SaveSettings(client);
		}

		/// <summary>
		///
		///     Fetched maintenance reminder options.
		/// 
		/// </summary>
		/// <returns></returns>
		public MaintenanceReminderInfo GetMaintenanceReminderMode()
		{
			var client = licenseStore.LoadSettings();
			return new MaintenanceReminderInfo
			{
				Mode = client.maintenanceMode,
				DateTime = client.maintenanceExpiryDate
			};
		}

		/// <summary>
		///
		///     Passes the maintenance reminder dates on to the reminder providers.
		/// 
		/// </summary>
		public void IncreaseConfig(DateTime current, DateTime maintenanceIsDue, DateTime maintenanceOverdue)
		{
			reminderProviders.EnableFunction(current, maintenanceIsDue, maintenanceOverdue);
		}

		public void IncreaseConfig(ILicense license)
		{
			// LicenseRegistered is invoked without a null check, so this throws if nothing has
			// subscribed.
			LicenseRegistered(license);
		}

		/// <summary>
		/// Stores a PaneConverter in the registered licenses, keyed by its ID.
		/// </summary>
		public void IncreaseConfig(PaneConverter license)
		{
			// Dictionary.Add throws when a license with the same ID is already registered.
			registeredLicenses.Add(license.ID, license);
		}

		#endregion

		#region Utility methods

		public DateTime IncreaseConfig(DateTime i)
		{
			// increase linearly as consecutive failures occur;
			// 5 minutes plus 10 per error, capped at 100 errors.

			var adjustedError = Math.Min(consecutiveErrors, 100);
			// With no errors the delay is 5 minutes, with 3 errors it is 35, and from 100 errors
			// onward it stays at 1005.
			var increment = 5 + adjustedError * 10;// MinIncrease in minutes

			// Add that many minutes to *now* not the prior i.
			var newT = DateTime.UtcNow.AddMinutes(increment);

			// Whether the new time or the earlier time i is returned is decided by
			// Activator.IncreaseConfig. The new time is always counted from the current UTC clock.
			if (Activator.IncreaseConfig(i, newT))
			{
				return newT;
			}
			else
			{
				return i;
			}
		}

		public Task<string> IncreaseConfig(string json, bool passthroughHeaders)
		{
			return licenseDeployment.RebuildControl(json, passthroughHeaders);
		}

		public void CopyResource(string keyString)
		{
			licenseDeployment.CopyResource(keyString);
		}

		public void RebuildControl()
		{
			// The settings are reloaded only if they were already loaded. Otherwise the next
			// access loads them lazily.
			if (this.clientSettings != null)
				this.clientSettings = licenseStore.LoadSettings();
		}

		public override void Dispose()
		{
			base.Dispose();
			currentLicense?.Dispose();
		}

		public string[] GetDebugInfo(bool incBundleValues = true, bool includeKey = true)
		{
			var info = new List<string>();
			var license = RegistryResolver.IncreaseConfig(GetCurrent());

			info.AddRange(license.IncreaseConfig(true, true));
			info.Add(String.Format(BuilderResolver.IncreaseConfig(106048), Scheduler.dzm()));

			return info.ToArray();
		}

		private void OnSchedulerError(Exception ex)
		{
			ErrorOccurred(ex);
		}

		#endregion
	}
}
