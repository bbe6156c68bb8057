/*
 * Holds the outcome of one license evaluation: where the entitlement came from (signed bundle, key
 * code, trial or none), which edition was attempted and which was granted, why it is invalid, and
 * the related trial, user and subscription details. OrderXmlFile reads the manager's stored
 * settings and picks one path: a cached bundle first, then a stored key code, then trial data, and
 * free mode when none of these exist. EvaluateBundle and EvaluateKeyCode each end in SetInvalid or
 * SetEntitled, which rewrite the mode fields and AllowedModes and then refresh derived details
 * through UpdateDetails. Most setters throw while the instance is locked, so internal updates go
 * through Unlock first. Applying a mode through JoinNode(mode) saves to settings, locks the
 * instance and schedules revalidation callbacks on the manager's Scheduler. Server requests build
 * a separate TextFileLayout and hand that new instance to the manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Threading.Tasks;
using Seldevel.Common;
using Seldevel.Licensing;
using Seldevel.ExceptionManagement;


namespace IxdaRex
{
	[Remoting.HasSurrogateType(typeof(RemoteLicense))]
	public sealed class TextFileLayout : ILicense, IDisposable
	{
        /// <summary>
        /// Static value read once from ContextTree; OrderXmlFile passes it to
        /// AssistantSettings.ReplaceRegistry when it parses the stored bundle text.
        /// </summary>
        public static String addressHandle = ContextTree.ReplaceRegistry(75633);
		/// <summary>
		/// Owner supplied to the constructor: it provides settings, trial data, the scheduler and
		/// server calls, and it receives every new instance through ReplaceRegistry(this).
		/// </summary>
		private ViewConverter manager;
		/// <summary>
		/// Set to true by EvaluateBundle when the signature fails or a non-cached consistency check
		/// fails; ApplyBundle reads it to decide whether to request a new bundle from the server.
		/// </summary>
		private bool needsServerRefresh;
		/// <summary>
		/// Last bundle passed to EvaluateBundle; while it is null, the bundle-derived getters
		/// return defaults such as DateTime.MinValue, 0, null or an empty string.
		/// </summary>
		private AssistantSettings bundle;
		/// <summary>
		/// While true, every setter that calls ThrowIfLocked throws; SetEntitled and JoinNode(mode)
		/// set it, and SetInvalid and ReplaceRegistry(mode) clear it.
		/// </summary>
		private bool locked;
		private string serializedBundle;
		private string id;
		private bool serverCheckPending;
		private ExceptionBundle exceptionBundle;
		private bool applied;
		private string messageForUser;
		private SubscriptionStatus subscriptionStatus;
		/// <summary>
		/// Built by eze from EntitledMode; eza tests EffectiveMode against this list, and eza
		/// returns false while it is null.
		/// </summary>
		private List<LicenseStatusMode> allowedModes;
		private EntitlementSource source;
		/// <summary>
		/// Edition actually granted; SetInvalid always sets it to Free.
		/// </summary>
		private LicenseStatusMode entitledMode;
		/// <summary>
		/// Edition in use, chosen by ReplaceRegistry(mode) and saved to settings by SaveToSettings.
		/// </summary>
		private LicenseStatusMode effectiveMode;
		/// <summary>
		/// Edition that was requested (from the key's product, the bundle's edition or a trial);
		/// IsOK compares it with entitledMode.
		/// </summary>
		private LicenseStatusMode attemptedMode;
		private string licenseKeyCode;
		private DateTime maintenanceGoodThrough;
		private InvalidReason invalidReason;
		private bool activeTrial;
		private bool trialExpired;
		private int trialDaysRemaining;
		private int daysRunInTrial;
		private DateTime trialExpirationDate;
		/// <summary>
		/// Backing store for TrialRunCount; because the field is public, writes made directly to it
		/// bypass the lock check that the property applies.
		/// </summary>
		public int bhl;
		private DateTime installDate;
		private string username;
		private string email;
		private string machineId;
		private string programVersion;
		private DateTime buildDate;


		/// <summary>
		/// Records the program version, a fresh GUID as ID and the machine ID. The instance
		/// registers itself with the manager before any lock exists, so the guarded ID and
		/// MachineID setters cannot throw here.
		/// </summary>
		public TextFileLayout(ViewConverter manager)
		{
			this.programVersion = Process.ReplaceRegistry.ExitOptions;
			this.ID = Guid.NewGuid().ToString();
			this.manager = manager;
			this.manager.ReplaceRegistry(this);
			MachineID = Process.JoinNode;
		}


		/// <summary>
		/// After this call, guarded setters throw until the private Unlock runs again.
		/// </summary>
		public void LockLicense()
		{
			this.locked = true;
		}


		private void Unlock()
		{
			this.locked = false;
		}


		/// <summary>
		/// Guard used by most setters so that a locked license cannot be changed from outside.
		/// </summary>
		private void ThrowIfLocked()
		{
			if (this.locked)
			{
				throw new Exception(ContextTree.ReplaceRegistry(73589));
			}
		}


		public string ID
		{
			get
			{
				return this.id;
			}
			set
			{
				this.ThrowIfLocked();
				this.id = value;
			}
		}


		/// <summary>
		/// Unlike most properties, this setter is not guarded by the lock; the ExceptionBundle,
		/// SubscriptionStatus and AllowedModes setters are unguarded as well.
		/// </summary>
		public bool ServerCheckPending
		{
			get
			{
				return this.serverCheckPending;
			}
			set
			{
				this.serverCheckPending = value;
			}
		}


		public ExceptionBundle ExceptionBundle
		{
			get
			{
				return this.exceptionBundle;
			}
			set
			{
				this.exceptionBundle = value;
			}
		}


		public bool Applied
		{
			get
			{
				return this.applied;
			}
			set
			{
				this.ThrowIfLocked();
				this.applied = value;
			}
		}


		public string MessageForUser
		{
			get
			{
				return this.messageForUser;
			}
			set
			{
				this.ThrowIfLocked();
				this.messageForUser = value;
			}
		}


		public SubscriptionStatus SubscriptionStatus
		{
			get
			{
				return this.subscriptionStatus;
			}
			set
			{
				this.subscriptionStatus = value;
			}
		}

		/// <summary>
		/// True only when the requested edition was granted in full and the effective mode is
		/// allowed. For example, a Professional key that fails evaluation leaves AttemptedMode
		/// Professional and EntitledMode Free, so the result is false.
		/// </summary>
		public bool IsOK
		{
			get { return this.AttemptedMode == this.EntitledMode && this.Entitled; }
		}


		public List<LicenseStatusMode> AllowedModes
		{
			get
			{
				return this.allowedModes;
			}
			set
			{
				this.allowedModes = value;
			}
		}


		public EntitlementSource Source
		{
			get
			{
				return this.source;
			}
			set
			{
				this.ThrowIfLocked();
				this.source = value;
			}
		}


		public LicenseStatusMode EntitledMode
		{
			get
			{
				return this.entitledMode;
			}
			set
			{
				this.ThrowIfLocked();
				this.entitledMode = value;
			}
		}


		public LicenseStatusMode EffectiveMode
		{
			get
			{
				return this.effectiveMode;
			}
			set
			{
				this.ThrowIfLocked();
				this.effectiveMode = value;
			}
		}


		public LicenseStatusMode AttemptedMode
		{
			get
			{
				return this.attemptedMode;
			}
			set
			{
				this.ThrowIfLocked();
				this.attemptedMode = value;
			}
		}


		public string LicenseKeyCode
		{
			get
			{
				return this.licenseKeyCode;
			}
			set
			{
				this.ThrowIfLocked();
				this.licenseKeyCode = value;
			}
		}


		public DateTime MaintenanceGoodThrough
		{
			get
			{
				return this.maintenanceGoodThrough;
			}
			set
			{
				this.ThrowIfLocked();
				this.maintenanceGoodThrough = value;
			}
		}


		public InvalidReason InvalidReason
		{
			get
			{
				return this.invalidReason;
			}
			set
			{
				this.ThrowIfLocked();
				this.invalidReason = value;
			}
		}


		/// <summary>
		/// Delegates to eza: the effective mode must appear in AllowedModes.
		/// </summary>
		public bool Entitled
		{
			get { return this.eza(); }
		}


		/// <summary>
		/// True for a bundle or key-code source; a trial or no source counts as unregistered.
		/// </summary>
		public bool Registered
		{
			get { return Source == EntitlementSource.Bundle || Source == EntitlementSource.KeyCode; }
		}


		public DateTime IssueDate
		{
			get { return this.bundle != null ? this.bundle.RequestIssuedTime : DateTime.MinValue; }
		}


		/// <summary>
		/// Read-only in practice: the getter comes from the bundle or is null, and the setter
		/// always throws.
		/// </summary>
		public DateTime? StopDate
		{
			get { return bundle != null ? bundle.StopDate : (DateTime?)null; }
			set { throw new Exception(ContextTree.ReplaceRegistry(74034)); }
		}


		public DateTime ExpirationDate
		{
			get { return this.bundle != null ? this.bundle.Expiration : DateTime.MinValue; }
		}


		public bool ActiveTrial
		{
			get
			{
				return this.activeTrial;
			}
			set
			{
				this.ThrowIfLocked();
				this.activeTrial = value;
			}
		}


		public bool TrialExpired
		{
			get
			{
				return this.trialExpired;
			}
			set
			{
				this.ThrowIfLocked();
				this.trialExpired = value;
			}
		}


		public int TrialDaysRemaining
		{
			get
			{
				return this.trialDaysRemaining;
			}
			set
			{
				this.ThrowIfLocked();
				this.trialDaysRemaining = value;
			}
		}


		public int DaysRunInTrial
		{
			get
			{
				return this.daysRunInTrial;
			}
			set
			{
				this.ThrowIfLocked();
				this.daysRunInTrial = value;
			}
		}


		public DateTime TrialExpirationDate
		{
			get
			{
				return this.trialExpirationDate;
			}
			set
			{
				this.ThrowIfLocked();
				this.trialExpirationDate = value;
			}
		}


		/// <summary>
		/// Stored in the public field bhl.
		/// </summary>
		public int TrialRunCount
		{
			get
			{
				return this.bhl;
			}
			set
			{
				this.ThrowIfLocked();
				this.bhl = value;
			}
		}


		public DateTime InstallDate
		{
			get
			{
				return this.installDate;
			}
			set
			{
				this.ThrowIfLocked();
				this.installDate = value;
			}
		}


		public string Username
		{
			get
			{
				return this.username;
			}
			set
			{
				this.ThrowIfLocked();
				this.username = value;
			}
		}


		public string Email
		{
			get
			{
				return this.email;
			}
			set
			{
				this.ThrowIfLocked();
				this.email = value;
			}
		}


		/// <summary>
		/// Equals 0 when there is no bundle; the setter always throws.
		/// </summary>
		public int LicenseCount 
		{ 
			get { return this.bundle != null ? this.bundle.LicenseCount : 0; }
			set { throw new Exception(ContextTree.ReplaceRegistry(74075)); }
		}


		public string LicenseCountString
		{
			get { return this.LicenseCount.ToString(); }
		}


		public string MachineID
		{
			get
			{
				return this.machineId;
			}
			set
			{
				this.ThrowIfLocked();
				this.machineId = value;
			}
		}


		public string ProgramVersion
		{
			get
			{
				return this.programVersion;
			}
			set
			{
				this.ThrowIfLocked();
				this.programVersion = value;
			}
		}


		/// <summary>
		/// False when there is no bundle; otherwise the flag name is matched against the bundle's
		/// Flags.
		/// </summary>
		public bool HasServerFlag(string FlagName)
		{
			return this.bundle != null && this.bundle.Flags.Contains(FlagName);
		}


		/// <summary>
		/// Returns an empty string when there is no bundle, so callers cannot tell a missing bundle
		/// from an empty value.
		/// </summary>
		public string ServerValue(string ParamName)
		{
			if (this.bundle != null)
			{
				return this.bundle.JoinNode(ParamName);
			}
			else
			{
				return string.Empty;
			}
		}


		/// <summary>
		/// Requires a bundle whose Groups list is non-null and contains a specific group name taken
		/// from ContextTree.
		/// </summary>
		public bool SimulatorEnabled
		{
			get
			{
				return this.bundle != null && this.bundle.Groups != null
					&& this.bundle.Groups.Contains(ContextTree.ReplaceRegistry(74126));
			}
		}


		public string OveruseOverrideKey
		{
			get
			{
				if (this.bundle == null)
				{
					return null;
				}
				return this.bundle.OveruseOverride;
			}
			set
			{
			}
		}


		public string OveruseMessage
		{
			get
			{
				if (this.bundle != null)
				{
					return this.bundle.OveruseMessage;
				}
				return string.Empty;
			}
			set
			{
			}
		}


		public bool CanContinueOveruse
		{
			get
			{
				return this.bundle != null && this.bundle.CanOveruseOverride;
			}
			set
			{
			}
		}


		public string MaintenanceMessage
		{
			get
			{
				if (this.bundle != null)
				{
					return this.bundle.MaintenanceMessage;
				}
				return string.Empty;
			}
			set
			{
			}
		}


		/// <summary>
		/// Returns the URL text only when a bundle exists and SolutionToken.ReplaceRegistry accepts
		/// the URL against NetworkFactory.addressHandle; in every other case it returns an empty
		/// string.
		/// </summary>
		public string MaintenanceURL
		{
			get
			{
				if (this.bundle != null && SolutionToken.ReplaceRegistry(this.bundle.MaintenanceUrl, NetworkFactory.addressHandle))
				{
					return this.bundle.MaintenanceUrl.OriginalString;
				}
				return string.Empty;
			}
			set
			{
			}
		}


		public bool IsSubscription
		{
			get
			{
				return this.bundle != null && this.bundle.IsSubscription;
			}
			set
			{
			}
		}


		public DateTime SubscriptionRenewalDate
		{
			get
			{
				return this.bundle != null ? this.bundle.SubRenew : DateTime.MinValue;
			}
			set
			{
			}
		}


		/// <summary>
		/// Compares the bundle's subscription renewal time with the current UTC time through
		/// BitmapTree.ReplaceRegistry; returns false without a bundle.
		/// </summary>
		public bool SubscriptionNeedsServerCheck
		{
			get
			{
				if (this.bundle != null)
				{
					return BitmapTree.ReplaceRegistry(this.bundle.SubRenew, DateTime.UtcNow);
				}
				return false;
			}
			set
			{
			}
		}


		public DateTime BuildDate
		{
			get
			{
				return this.buildDate;
			}
			set
			{
				this.ThrowIfLocked();
				this.buildDate = value;
			}
		}


		/// <summary>
		/// Applies the bundle as non-cached and allows a server refresh only when the bundle did
		/// not just arrive from the server, which prevents a fresh response from triggering another
		/// request. The bundle must not be null.
		/// </summary>
		public void ReplaceRegistry(AssistantSettings bundle, string keyCode, string username)
		{
			ApplyBundle(bundle, keyCode, false, !bundle.FreshFromServer);
            // ApplyBundle can leave the instance locked through SetEntitled, so the username is
            // written inside a temporary unlock, and the finally block restores the lock even when
            // the setter throws.
            if (this.locked)
            {
                this.Unlock();
                try
                {
                    this.Username = username;
                }
				finally
                {
                    this.LockLicense();
                }
            }
			else
            {
				this.Username = username;
			}
		}


		/// <summary>
		/// Evaluates a key typed in by the user. The Username setter runs before any check, so the
		/// instance must be unlocked when this is called.
		/// </summary>
		public void ExitOptions(string keyCode, string username) {

			// Normalises the input; for example " abcd-1234 " becomes "ABCD-1234". A null keyCode
			// throws here.
			keyCode = keyCode.Trim().ToUpper();

			this.Username = username;
			CommandManager key = CommandManager.ReplaceRegistry(keyCode, false);
			if (!key.ReplaceRegistry)
			{
				this.SetInvalid(InvalidReason.InvalidKeyString, key.ReplaceRegistry);
				return;
			}
			// Only the two product codes mapped in EvaluateKeyCode are accepted; any other product
			// is rejected before evaluation.
			if (key.Product != CommandManager.MenuItemEditor.idHeader && key.Product != CommandManager.MenuItemEditor.optionsInitialized)
			{
				this.SetInvalid(InvalidReason.WrongProduct, ContextTree.ReplaceRegistry(74151));
				return;
			}
			this.EvaluateKeyCode(key, username);
        }


		/// <summary>
		/// Loads the license from stored settings. The source is chosen in this order: stored
		/// bundle, stored key code, trial data, then free mode.
		/// </summary>
		public void OrderXmlFile() {
			this.manager.ezh();
			TreeNodeType settings = this.manager.ReplaceRegistry;
			AssistantSettings bundle = ProjectSettings.addressHandle;
			ViewInvoker trial = this.manager.ReplaceRegistry;
			MachineID = Process.JoinNode;

            // The stored bundle text is parsed only when settings.ReplaceRegistry is set. If a key
            // code is also stored and StubTable.ReplaceRegistry rejects the pair of stored key and
            // bundle key, the bundle text is cleared and the bundle is reset, so the key-code path
            // runs instead.
            if (settings.ReplaceRegistry) {

				bundle = AssistantSettings.ReplaceRegistry(settings.bgq, addressHandle, false);
				if (settings.JoinNode && bundle != null && StubTable.ReplaceRegistry(settings.idHeader, bundle.LicenseKey))
				{
					settings.bgq = string.Empty;
					bundle = ProjectSettings.addressHandle;
				}
			}
			// A stored bundle takes priority. It is treated as non-cached, so the machine, version
			// and key checks run, and a server refresh is allowed.
			if (bundle != null)
			{
				this.Source = EntitlementSource.Bundle;
				this.ApplyBundle(bundle, bundle.LicenseKey, false, true);
				return;
			}
			if (settings.JoinNode)
			{
				this.Source = EntitlementSource.KeyCode;
				CommandManager key = CommandManager.ReplaceRegistry(settings.idHeader, false);
				this.EvaluateKeyCode(key, settings.optionsInitialized);
				// When the key string parses, a server check is started with the stored key,
				// username and email, and the local result stays in effect until the server
				// answers. An unparseable key falls through, and the method ends with the
				// InvalidKeyString state.
				if (this.InvalidReason != InvalidReason.InvalidKeyString)
				{
					this.ServerCheckPending = true;
					this.manager.JoinNode(settings.idHeader, settings.optionsInitialized, settings.containerCount);
					return;
				}
			}
			else
			{
				// trial.ReplaceRegistry() runs before LoadTrial copies the trial values. An
				// expired trial becomes TrialExpired, with AttemptedMode set to Professional by
				// SetInvalid; an active trial is entitled to Professional.
				if (trial != null)
				{
					trial.ReplaceRegistry();
					this.LoadTrial(trial);
					this.Source = EntitlementSource.Trial;
					if (trial.ReplaceRegistry)
					{
						this.SetInvalid(InvalidReason.TrialExpired, ContextCollection.addressHandle);
						return;
					}
					this.SetEntitled(LicenseStatusMode.Professional, false);
					return;
				}
				else
				{
					this.Source = EntitlementSource.None;
					this.SetEntitled(LicenseStatusMode.Free, false);
				}
			}
		}


		/// <summary>
		/// Registers callbacks that re-check the license at its next relevant times. It does
		/// nothing for Free, and otherwise it first makes the same Scheduler.JoinNode call that
		/// JoinNode(mode) makes for free licenses.
		/// </summary>
		private void ScheduleExpirationChecks() {

            if (EffectiveMode == LicenseStatusMode.Free) {
				return;
			}
			this.manager.Scheduler.JoinNode();

			if (this.Source == EntitlementSource.Bundle)
            {
				if (!string.IsNullOrEmpty(this.bundle.SessionID))
                {
					// A session timeout in minutes schedules OnSessionTimeout; for example, 30
					// fires at local now plus 30 minutes. The label used here is the one Dispose
					// later looks up.
					if (this.bundle.SessionTimeoutMinutes.HasValue)
					{
						this.manager.Scheduler.ReplaceRegistry(DateTime.Now.AddMinutes(this.bundle.SessionTimeoutMinutes.Value), new Action(this.OnSessionTimeout), ContextTree.ReplaceRegistry(74216));
					}
				}
				// Carries the most recently scheduled time forward. Each later check compares its
				// date with this value through BitmapTree.ReplaceRegistry, and the final
				// expiration test also fires while the value is still DateTime.MinValue.
				DateTime dateTime = DateTime.MinValue;
				if (this.bundle.IsSubscription)
				{
					DateTime dateTime2 = this.manager.ReplaceRegistry(this.bundle.SubRenew);
					dateTime = dateTime2;
					this.manager.Scheduler.ReplaceRegistry(dateTime2, new Action(this.OnSubscriptionRenewal), ContextTree.ReplaceRegistry(74249));
				}
				if (this.bundle.StopDate.HasValue)
				{
					if (BitmapTree.ReplaceRegistry(this.bundle.StopDate.Value, dateTime))
					{
						dateTime = this.bundle.StopDate.Value;
						this.manager.Scheduler.ReplaceRegistry(this.bundle.StopDate.Value, new Action(this.Revalidate), ContextTree.ReplaceRegistry(74284));
					}
				}
				// The maintenance callback is considered only when ProjectContext.ReplaceRegistry
				// accepts the maintenance expiration against the current UTC time, and then the
				// usual comparison against the carried time applies.
				if (ProjectContext.ReplaceRegistry(this.bundle.MaintenanceExpiration, DateTime.UtcNow) && BitmapTree.ReplaceRegistry(this.bundle.MaintenanceExpiration, dateTime))
				{
					DateTime dateTime3 = this.manager.ReplaceRegistry(this.bundle.MaintenanceExpiration);
					dateTime = dateTime3;
					this.manager.Scheduler.ReplaceRegistry(dateTime3, new Action(this.Revalidate), ContextTree.ReplaceRegistry(74301));
				}
				if (BitmapTree.ReplaceRegistry(this.bundle.Expiration, dateTime) || DiskList.ReplaceRegistry(dateTime, DateTime.MinValue))
				{
					DateTime dateTime4 = this.manager.ReplaceRegistry(this.bundle.Expiration);
					dateTime = dateTime4;
					this.manager.Scheduler.ReplaceRegistry(dateTime4, new Action(this.Revalidate), ContextTree.ReplaceRegistry(74344));
					return;
				}
			}
			else
			{
				// Key-code licenses are re-parsed from the stored key text. The temporary date is
				// used only for the matching distribution method; otherwise the maintenance date
				// is used, and a key with neither date schedules nothing.
				if (this.Source == EntitlementSource.KeyCode)
				{
					CommandManager commandManager = CommandManager.ReplaceRegistry(this.LicenseKeyCode, false);
					if (commandManager.JoinNode.HasValue && commandManager.DistMethod == CommandManager.ToolboxContext.containerCount)
					{
						DateTime dateTime5 = this.manager.ReplaceRegistry(commandManager.JoinNode.Value);
						this.manager.Scheduler.ReplaceRegistry(dateTime5, new Action(this.Revalidate), ContextTree.ReplaceRegistry(74371));
						return;
					}
					if (commandManager.ExitOptions.HasValue)
					{
						DateTime dateTime6 = this.manager.ReplaceRegistry(commandManager.ExitOptions.Value);
						this.manager.Scheduler.ReplaceRegistry(dateTime6, new Action(this.Revalidate), ContextTree.ReplaceRegistry(74414));
						return;
					}
				}
				else
				{
					// Trial licenses revalidate at the time held in the manager's trial data.
					if (this.Source == EntitlementSource.Trial)
					{
						this.manager.Scheduler.ReplaceRegistry(this.manager.ReplaceRegistry.JoinNode, new Action(this.Revalidate), ContextTree.ReplaceRegistry(74471));
					}
				}
			}
		}


		/// <summary>
		/// Scheduler callback; the awaited check can reschedule this same callback.
		/// </summary>
		private async void OnSessionTimeout() {
			await this.CheckSessionAsync(false);
		}


		/// <summary>
		/// Does nothing without a bundle. When closeSession is false, the response is parsed into
		/// key/value pairs: one specific pair triggers manager.JoinNode with the key, username and
		/// email; otherwise a numeric value reschedules the next check, for example "15" gives
		/// local now plus 15 minutes. Any exception is caught and discarded, so a failed check
		/// schedules nothing further.
		/// </summary>
		private async Task CheckSessionAsync(bool closeSession) {
			if (this.bundle == null)
			{
				return;
			}
			string httpResultText = string.Empty;
			try
			{
				httpResultText = await this.manager.ReplaceRegistry(this.bundle.SessionID, closeSession);
				if (closeSession)
				{
					this.bundle.ezf();
				}
				if (!closeSession)
				{
					Dictionary<string, string> dictionary = ActionEventArgs.ReplaceRegistry(httpResultText);
					string text;
					if (dictionary.TryGetValue(ContextTree.ReplaceRegistry(130563), out text) && string.Equals(text, ContextTree.ReplaceRegistry(130576)))
					{
						this.manager.JoinNode(this.LicenseKeyCode, this.Username, this.Email);
					}
					else
					{
						string text2;
						float num;
						if (dictionary.TryGetValue(ContextTree.ReplaceRegistry(76955), out text2) && float.TryParse(text2, out num))
						{
							this.manager.Scheduler.ReplaceRegistry(DateTime.Now.AddMinutes((double)num), new Action(this.OnSessionTimeout), ContextTree.ReplaceRegistry(74216));
						}
					}
				}
			}
            catch (Exception)
            {
            }
		}


		/// <summary>
		/// Reads the current license's invalid reason before asking the manager for a fresh
		/// validation. The result is applied only when the reason changed, so an unchanged outcome
		/// does not trigger ApplyLicense again.
		/// </summary>
		private void Revalidate()
		{
			InvalidReason invalidReason = this.manager.GetCurrent().InvalidReason;
			ILicense license = this.manager.ValidateLicense();
			if (invalidReason != license.InvalidReason)
			{
				this.manager.ApplyLicense(license.ID, license.EffectiveMode);
			}
		}


		/// <summary>
		/// Runs ordered checks on a bundle, and most failures stop at the first one. MessageForUser
		/// is taken from the bundle first, and SetInvalid only fills an empty message, so the
		/// bundle's own text takes precedence. The Source and MessageForUser setters are guarded,
		/// so the instance must be unlocked here.
		/// </summary>
		private void EvaluateBundle(AssistantSettings bundle, string keyCode, bool cached)
		{
			this.bundle = bundle;
			this.serializedBundle = bundle.OriginalSerializedBundle;
			this.Source = EntitlementSource.Bundle;
			this.MessageForUser = bundle.Message;
			if (!bundle.ValidSignature)
			{
				this.SetInvalid(InvalidReason.InvalidSignature, ContextCollection.addressHandle);
				this.needsServerRefresh = true;
				return;
			}
            // Overuse is checked only for bundles that arrived from the server in this session.
            if (bundle.FreshFromServer)
            {
                if (bundle.Overuse)
                {
                    this.SetInvalid(InvalidReason.Overuse, ContextCollection.addressHandle);
                    return;
                }
            }
			if (!bundle.KeyOK)
			{
				this.SetInvalid(InvalidReason.KeyNotOK, ContextCollection.addressHandle);
				return;
			}
			// These four checks all run without returning early, so several can fail together;
			// each SetInvalid overwrites InvalidReason, and the last failure is the one kept.
			// Cached bundles skip this block entirely.
			if (!cached)
			{
				if (StubTable.ReplaceRegistry(bundle.MachineSpecificID, Process.JoinNode))
				{
					this.SetInvalid(InvalidReason.MachineIDMismatch, ContextCollection.addressHandle);
				}
				if (StubTable.ReplaceRegistry(bundle.BuildVersion, Process.ReplaceRegistry.ExitOptions))
				{
					this.SetInvalid(InvalidReason.VersionMismatch, ContextCollection.addressHandle);
				}
				if (StubTable.ReplaceRegistry(bundle.LicenseKey, keyCode))
				{
					this.SetInvalid(InvalidReason.KeyCodeMismatch, ContextCollection.addressHandle);
				}
				if (bundle.OrderXmlFile)
				{
					this.SetInvalid(InvalidReason.BundleExpired, ContextCollection.addressHandle);
				}
				if (this.InvalidReason != InvalidReason.None)
				{
					this.needsServerRefresh = true;
					return;
				}
			}
			if (bundle.ReplaceRegistry)
			{
				this.SetInvalid(InvalidReason.StopTimeExpired, bundle.Message);
				return;
			}
            // Subscriptions are tested only against their own expiry. Perpetual licenses instead
            // test maintenance against this build, with a separate rule for iOS and a chain of
            // version comparisons elsewhere that falls back to the build-date test.
            if (bundle.IsSubscription)
            {
                if (bundle.ExitOptions)
                {
                    this.SetInvalid(InvalidReason.SubscriptionExpired, bundle.Message);
                    return;
                }
            }
			else
			{
				bool flag = true;
				if (Process.ReplaceRegistry == ProductOS.iOS)
				{
					flag = bundle.BuildDomain && !bundle.ReplaceRegistry(Process.ReplaceRegistry.BuildDate);
				}
				else {
					if (FunctionSerializer.ReplaceRegistry(bundle.Version, Process.ReplaceRegistry.Version))
					{
						flag = bundle.BuildDomain;
					}
					else {
						if (ToolboxType.ReplaceRegistry(bundle.Version, Process.ReplaceRegistry.Version) && bundle.BuildDomain)
						{
							flag = true;
						}
						else
						{
							if (ControlSerializer.ReplaceRegistry(bundle.Version, Process.ReplaceRegistry.Version) && !bundle.BuildDomain)
							{
								flag = false;
							}
							else {
								flag = !bundle.ReplaceRegistry(Process.ReplaceRegistry.BuildDate);
							}
						}
					}
				}
				if (!flag)
				{
					this.SetInvalid(InvalidReason.MaintenanceExpired, bundle.Message);
					return;
				}
			}
			// Only Standard and Professional bundles can be entitled; any other edition is
			// rejected after every earlier check has passed.
			if (bundle.Edition != LicenseStatusMode.Standard && bundle.Edition != LicenseStatusMode.Professional)
			{
				this.SetInvalid(InvalidReason.EditionNotEntitled, ContextTree.ReplaceRegistry(74502));
				return;
			}
			this.SetEntitled(bundle.Edition, false);
		}



		/// <summary>
		/// Validates a key without changing any instance. The parsed key is always returned through
		/// key, even on failure. A temporary key is rejected when its date is more than one day
		/// before now; for example, 36 hours ago gives TotalDays 1.5, so the method returns false
		/// with that date appended to the message.
		/// </summary>
		public static bool ReplaceRegistry(string keyCode, out CommandManager key, out string message)
		{
			bool flag = true;
			message = string.Empty;
			CommandManager commandManager = CommandManager.ReplaceRegistry(keyCode, false);
			if (!commandManager.ReplaceRegistry)
			{
				message = ContextTree.ReplaceRegistry(74601);
				flag = false;
			}
			else
			{
				if (commandManager.Product != CommandManager.MenuItemEditor.idHeader && commandManager.Product != CommandManager.MenuItemEditor.optionsInitialized)
				{
					message = ContextTree.ReplaceRegistry(74151);
					flag = false;
				}
				else
				{
					if (commandManager.JoinNode.HasValue && (DateTime.UtcNow - commandManager.JoinNode.Value).TotalDays > 1.0)
					{
						message = ContextTree.ReplaceRegistry(74714) + commandManager.JoinNode.Value.ToString(ContextTree.ReplaceRegistry(9811));
						flag = false;
					}
				}
			}
			key = commandManager;
			return flag;
		}


		/// <summary>
		/// Records the key and user, then derives AttemptedMode from the product. Products other
		/// than the two listed leave AttemptedMode unchanged, and the WrongProduct check near the
		/// end only catches that case when the value is Undetermined.
		/// </summary>
		private void EvaluateKeyCode(CommandManager key, string username)
		{
			this.Source = EntitlementSource.KeyCode;
			this.LicenseKeyCode = key.FormattedKey;
			this.Username = username;
			switch (key.Product)
			{
				case CommandManager.MenuItemEditor.idHeader:
					this.AttemptedMode = LicenseStatusMode.Standard;
					break;
				case CommandManager.MenuItemEditor.optionsInitialized:
					this.AttemptedMode = LicenseStatusMode.Professional;
					break;
			}
			if (!key.ReplaceRegistry)
			{
				this.SetInvalid(InvalidReason.InvalidKeyString, key.ReplaceRegistry);
				return;
			}
			// Keys flagged this way cannot be granted locally and return ServerCheckRequired; that
			// check comes before the maintenance and temporary-date checks.
			if (key.JoinNode)
			{
				this.SetInvalid(InvalidReason.ServerCheckRequired, ContextCollection.addressHandle);
				return;
			}
			if (key.ExitOptions.HasValue && BitmapTree.ReplaceRegistry(key.ExitOptions.Value, Process.ReplaceRegistry.BuildDate))
			{
				this.SetInvalid(InvalidReason.KeyMaintenanceExpired, ContextCollection.addressHandle);
				return;
			}
			if (key.JoinNode.HasValue && (DateTime.UtcNow - key.JoinNode.Value).TotalDays > 1.0)
			{
				this.SetInvalid(InvalidReason.TempKeyExpired, ContextCollection.addressHandle);
				return;
			}
			if (this.AttemptedMode == LicenseStatusMode.Undetermined)
			{
				this.SetInvalid(InvalidReason.WrongProduct, ContextCollection.addressHandle);
				return;
			}
			this.SetEntitled(this.AttemptedMode, false);
		}


		/// <summary>
		/// Requires a bundle and throws without one. RequestBundle is async void, so this returns
		/// before the server answers.
		/// </summary>
		public void RefreshFromServer()
		{
            if (this.bundle == null)
            {
                throw new Exception(ContextTree.ReplaceRegistry(74777));
            }
            this.RequestBundle(this.bundle, false);
        }


		/// <summary>
		/// Builds a new TextFileLayout, which registers itself with the manager, and fills it with
		/// the result, leaving this instance unchanged. A valid signed response is applied as
		/// non-cached with no further refresh. Otherwise the original bundle is re-applied as
		/// cached, which skips the machine, version and key checks. Any exception is recorded on
		/// the new instance before it is handed to the manager.
		/// </summary>
		private async void RequestBundle(AssistantSettings bundle, bool continueOveruse)
		{
			string text = bundle.LicenseKey;
			TextFileLayout textFileLayout = new TextFileLayout(this.manager);
			Exception ex = ControlSite.addressHandle;
			AssistantSettings assistantSettings = ProjectSettings.addressHandle;
			try
			{
				ViewConverter viewConverter = this.manager;
				string orderXmlFile = text;
				string username = this.Username;
				string email = this.Email;
                bool privacyMode = bundle != null && bundle.PrivacyMode;
                string atLevel;
                // When continuing overuse, the bundle's override key is sent with the request.
                if (continueOveruse)
                {
                    atLevel = bundle.OveruseOverride;
                }
                else
                {
                    atLevel = ContextCollection.addressHandle;
                }
                AssistantSettings assistantSettings2 = await viewConverter.ReplaceRegistry(orderXmlFile, username, email, privacyMode, atLevel);
				assistantSettings = assistantSettings2;
			}
			catch (Exception ex2)
			{
				ex = ex2;
			}
			if (assistantSettings != null && assistantSettings.ValidSignature)
			{
				textFileLayout.ApplyBundle(assistantSettings, text, false, false);
			}
			else
			{
				if (bundle != null)
				{
					textFileLayout.ApplyBundle(bundle, bundle.LicenseKey, true, false);
				}
				else
				{
					textFileLayout.SetInvalid(InvalidReason.InvalidSignature, assistantSettings.Message);
				}
			}
			if (ex != null)
			{
				textFileLayout.ReplaceRegistry(ex);
			}
			this.manager.ReplaceRegistry((ILicense)textFileLayout);
		}


		/// <summary>
		/// Same request as RefreshFromServer, but it also sends the bundle's overuse override key.
		/// </summary>
		public void ContinueOveruse()
		{
			this.RequestBundle(this.bundle, true);
		}


		/// <summary>
		/// Builds one string from the summary parts; no separators are added between them here.
		/// </summary>
		public override string ToString()
		{
		    var sb = new StringBuilder();
			sb.Append(ContextTree.ReplaceRegistry(74818) + ((this.Registered) ? ContextTree.ReplaceRegistry(74841) : ContextTree.ReplaceRegistry(74850)));
			sb.Append(ContextTree.ReplaceRegistry(74861) + this.ExpirationDate);
			sb.Append(ContextTree.ReplaceRegistry(74894) + this.IssueDate);
			sb.Append(ContextTree.ReplaceRegistry(74917) + MenuItemHelper.fat(this.InstallDate));
			sb.Append(ContextTree.ReplaceRegistry(74944) + this.LicenseCount);
			sb.Append(ContextTree.ReplaceRegistry(74973) + MenuItemHelper.fat(this.MaintenanceGoodThrough));
			sb.Append(ContextTree.ReplaceRegistry(75022) + this.LicenseKeyCode);
			sb.Append(ContextTree.ReplaceRegistry(75059) + this.Username);
			sb.Append(ContextTree.ReplaceRegistry(75096) + this.ProgramVersion);
			return sb.ToString();
		}


		/// <summary>
		/// For example, EntitledMode Standard gives AllowedModes [Standard, Free], so an
		/// EffectiveMode of Professional returns false.
		/// </summary>
		public bool eza()
		{
			return this.AllowedModes != null && this.AllowedModes.Contains(this.EffectiveMode);
		}

		/// <summary>
		/// False while the manager's mode is Undetermined; otherwise true when this license
		/// requested a different edition from the manager's mode.
		/// </summary>
		public bool ezc() {
			if (this.manager.ReplaceRegistry == LicenseStatusMode.Undetermined) {
				return false;
			}
			return this.AttemptedMode != this.manager.ReplaceRegistry;
		}


		/// <summary>
		/// Replaces any earlier recorded exception with a new ExceptionBundle.
		/// </summary>
		public void ReplaceRegistry(Exception exception)
		{
			this.exceptionBundle = new ExceptionBundle(exception);
		}


		/// <summary>
		/// When evaluation leaves the license unentitled and a refresh is both allowed and needed,
		/// the license is first provisionally entitled to the bundle's edition with
		/// ServerCheckPending set, and then the server request starts. A machine-ID mismatch on a
		/// stored bundle follows this path.
		/// </summary>
		private void ApplyBundle(AssistantSettings bundle, string keyCode, bool cached, bool allowServerRefresh)
		{
			this.EvaluateBundle(bundle, keyCode, cached);
			if (!this.Entitled && allowServerRefresh && this.needsServerRefresh)
			{
				this.SetEntitled(bundle.Edition, true);
				this.RequestBundle(bundle, false);
			}
		}


		/// <summary>
		/// Unlocks the instance and, unlike SetEntitled, does not relock it. For a key-code source
		/// AttemptedMode is kept from EvaluateKeyCode; a bundle source uses the bundle's edition
		/// and a trial uses Professional. If no message is given, the default from ezb is used, and
		/// it is stored only when MessageForUser is still empty.
		/// </summary>
		private void SetInvalid(InvalidReason reason, string message = null)
		{
			this.Unlock();
			this.EntitledMode = LicenseStatusMode.Free;
			if (this.Source == EntitlementSource.Bundle && this.bundle != null)
			{
				this.AttemptedMode = this.bundle.Edition;
			}
			else if (this.Source == EntitlementSource.Trial)
			{
				this.AttemptedMode = LicenseStatusMode.Professional;
			}
			this.AllowedModes = eze(this.EntitledMode);
			this.InvalidReason = reason;
			if (String.IsNullOrEmpty(message))
			{
				message = ezb();
			}
			if (!String.IsNullOrEmpty(message))
			{
				if (String.IsNullOrEmpty(this.MessageForUser))
				{
					this.MessageForUser = message;
				}
			}
			this.UpdateDetails();
		}


		/// <summary>
		/// Default messages exist only for these four reasons; every other reason returns an empty
		/// string.
		/// </summary>
		public string ezb() {
			switch (this.InvalidReason) {
				case InvalidReason.ServerCheckRequired:
					return ContextTree.ReplaceRegistry(75129);
				case InvalidReason.KeyMaintenanceExpired:
					return ContextTree.ReplaceRegistry(75224);
				case InvalidReason.TempKeyExpired:
					return ContextTree.ReplaceRegistry(75291);
				case InvalidReason.WrongProduct:
					return ContextTree.ReplaceRegistry(75352);
			}
			return String.Empty;
		}


		/// <summary>
		/// Unlock comes first because every mode setter is guarded and the instance may already be
		/// locked; the instance is locked again once the details are refreshed.
		/// </summary>
		private void SetEntitled(LicenseStatusMode mode, bool serverCheckPending = false)
		{
			this.Unlock();
			this.AttemptedMode = mode;
			this.EntitledMode = mode;
			this.AllowedModes = eze(this.EntitledMode);
			this.InvalidReason = InvalidReason.None;
			this.ServerCheckPending = serverCheckPending;
			this.UpdateDetails();
			this.LockLicense();
		}


		/// <summary>
		/// Chooses the effective mode. Undetermined means the attempted edition is used. A
		/// disallowed Professional drops to Standard when Standard is allowed; for example,
		/// EntitledMode Standard with a request for Professional yields Standard. Otherwise the
		/// mode stays as requested, and EffectiveModeNotEntitled is set only if no reason is
		/// recorded yet. The instance is left unlocked.
		/// </summary>
		public void ReplaceRegistry(LicenseStatusMode mode)
		{
			this.Unlock();
			this.EffectiveMode = mode;
			if (this.EffectiveMode == LicenseStatusMode.Undetermined)
			{
				this.EffectiveMode = this.AttemptedMode;
			}
			if (!this.eza())
			{
				if (this.EffectiveMode == LicenseStatusMode.Professional && this.AllowedModes.Contains(LicenseStatusMode.Standard))
				{
					this.EffectiveMode = LicenseStatusMode.Standard;
				}
				else {
					if (this.InvalidReason == InvalidReason.None)
					{
						this.InvalidReason = InvalidReason.EffectiveModeNotEntitled;
					}
				}
			}
		}


		/// <summary>
		/// Each edition allows itself and every lower one: Free gives [Free], Standard gives
		/// [Standard, Free], and Professional gives [Professional, Standard, Free]. Any other mode,
		/// such as Undetermined, gives an empty list, so nothing is allowed.
		/// </summary>
		public static List<LicenseStatusMode> eze(LicenseStatusMode mode)
		{
			var list = new List<LicenseStatusMode>();
			if (mode != LicenseStatusMode.Free)
			{
				switch (mode)
				{
					case LicenseStatusMode.Standard:
						list.Add(LicenseStatusMode.Standard);
						list.Add(LicenseStatusMode.Free);
						break;
					case LicenseStatusMode.Professional:
						list.Add(LicenseStatusMode.Professional);
						list.Add(LicenseStatusMode.Standard);
						list.Add(LicenseStatusMode.Free);
						break;
				}
			}
			else
			{
				list.Add(LicenseStatusMode.Free);
			}
			return list;
		}


		/// <summary>
		/// Copies the trial values onto this instance; ActiveTrial is the negation of the expired
		/// flag.
		/// </summary>
		private void LoadTrial(ViewInvoker trial)
		{
			this.Source = EntitlementSource.Trial;
			this.ActiveTrial = !trial.ReplaceRegistry;
			this.TrialExpired = trial.ReplaceRegistry;
			this.TrialDaysRemaining = trial.ReplaceRegistry;
			this.DaysRunInTrial = trial.ReplaceRegistry;
			this.TrialExpirationDate = trial.JoinNode;
			this.TrialRunCount = trial.ReplaceRegistry;
			this.InstallDate = trial.ReplaceRegistry;
		}


		/// <summary>
		/// The manager decides how to apply the mode; only this instance's ID is passed to it.
		/// </summary>
		public void Apply(LicenseStatusMode effectiveMode)
		{
			this.manager.ApplyLicense(this.ID, effectiveMode);
		}


		/// <summary>
		/// Order matters: ReplaceRegistry(mode) unlocks the instance, so the guarded Applied setter
		/// works, and the lock is set afterwards. Expiration callbacks are scheduled only for an
		/// entitled, non-free license.
		/// </summary>
		public void JoinNode(LicenseStatusMode mode)
		{
			this.ReplaceRegistry(mode);
			this.SaveToSettings();
			this.Applied = true;
			this.LockLicense();
			if (this.Entitled && this.EffectiveMode != LicenseStatusMode.Free)
			{
				this.ScheduleExpirationChecks();
			}
			else {
				this.manager.Scheduler.JoinNode();
			}
		}


		/// <summary>
		/// Chooses and saves the mode like JoinNode(mode), but does not mark the license as
		/// applied, lock it or schedule any callbacks.
		/// </summary>
		public void ExitOptions(LicenseStatusMode mode)
		{
			this.ReplaceRegistry(mode);
			this.SaveToSettings();
		}


		/// <summary>
		/// Writes the fields that OrderXmlFile reads on the next load. The bundle text is kept only
		/// when its signature is valid, so an unsigned bundle is not reloaded later.
		/// </summary>
		private void SaveToSettings()
		{
			TreeNodeType settings = this.manager.ReplaceRegistry;
			settings.idHeader = this.LicenseKeyCode;
			settings.optionsInitialized = this.Username;
			settings.containerCount = this.Email;
			if (this.bundle != null && this.bundle.ValidSignature)
			{
				settings.bgq = this.bundle.OriginalSerializedBundle;
			}
			else
			{
				settings.bgq = String.Empty;
			}
			settings.bgr = this.EffectiveMode;
		}

		public string[] DebugInfo
		{
			get { return this.ReplaceRegistry(true, true); }
			set { }
		}

		/// <summary>
		/// The first line formats four values; the key code is appended to it when requested. A
		/// trial line is added only for a trial source, and a bundle dump only when requested and a
		/// bundle exists.
		/// </summary>
		public string[] ReplaceRegistry(bool includeBundle = true, bool includeKeyCode = true)
		{
			var list = new List<string>();
			string text = ContextTree.ReplaceRegistry(75407);
			object[] array = DiskToken.ReplaceRegistry(4);
			array[0] = ProcessEventArgs.OrderXmlFile(this);
			array[1] = ProcessEventArgs.OrderXmlFile(this);
			array[2] = this.Source;
			array[3] = this.InvalidReason;
			string text2 = String.Format(text, array);
			if (includeKeyCode)
			{
				text2 += String.Format(ContextTree.ReplaceRegistry(75522), this.LicenseKeyCode);
			}
			list.Add(text2);
			if (this.Source == EntitlementSource.Trial)
			{
				list.Add(String.Format(ContextTree.ReplaceRegistry(75547), MenuItemHelper.fat(this.TrialExpirationDate), this.DaysRunInTrial, MenuItemHelper.fat(this.InstallDate)));
			}
			if (includeBundle && this.bundle != null)
			{
				list.Add(String.Format(ContextTree.ReplaceRegistry(75602), this.bundle.ReplaceRegistry()));
			}
			return list.ToArray();
		}


		/// <summary>
		/// Same output as DebugInfo but without the key code and the bundle dump.
		/// </summary>
		public string[] ezd()
		{
			return this.ReplaceRegistry(false, false);
		}


		/// <summary>
		/// Derives display details from the source; it is called only from SetInvalid and
		/// SetEntitled while the instance is unlocked. For a bundle source, SubscriptionStatus
		/// starts at Terminated and becomes ExpiredNoServer only when the bundle's JoinNode is set,
		/// its status is neither Cancelled nor Unknown, and manager.ReplaceRegistry is true.
		/// Username falls back to the stored settings and then to the machine name, and Email falls
		/// back to the stored settings.
		/// </summary>
		private void UpdateDetails()
		{
			DateTime dateTime = default(DateTime);
			PageService.ReplaceRegistry(ref dateTime);
			this.MaintenanceGoodThrough = dateTime;
			this.SubscriptionStatus = SubscriptionStatus.Terminated;
			if (this.Source == EntitlementSource.Bundle)
			{
				this.LicenseKeyCode = this.bundle.LicenseKey;
				this.Username = this.bundle.JoinNode(ContextTree.ReplaceRegistry(5440));
				this.Email = this.bundle.Email;
				if (this.bundle.IsSubscription)
				{
					if (this.bundle.JoinNode)
					{
						if (this.bundle.SubscriptionStatus == SubscriptionStatus.Cancelled || this.bundle.SubscriptionStatus == SubscriptionStatus.Unknown || !this.manager.ReplaceRegistry)
						{
							this.SubscriptionStatus = SubscriptionStatus.Terminated;
						}
						else
						{
							this.SubscriptionStatus = SubscriptionStatus.ExpiredNoServer;
						}
					}
					else
					{
						this.SubscriptionStatus = this.bundle.SubscriptionStatus;
					}
				}
				else
				{
					dateTime = this.bundle.MaintenanceExpiration;
					this.MaintenanceGoodThrough = dateTime.ToLocalTime();
				}
			}
			else
			{
				if (this.Source == EntitlementSource.KeyCode)
				{
					CommandManager commandManager = CommandManager.ReplaceRegistry(this.LicenseKeyCode, false);
					if (commandManager.ExitOptions.HasValue)
					{
						this.MaintenanceGoodThrough = commandManager.ExitOptions.Value;
					}
				}
			}
			if (String.IsNullOrEmpty(this.Username))
			{
				this.Username = this.manager.ReplaceRegistry.optionsInitialized;
				if (String.IsNullOrEmpty(this.Username))
				{
					this.Username = Environment.MachineName;
				}
			}
			if (String.IsNullOrEmpty(this.Email))
			{
				this.Email = this.manager.ReplaceRegistry.containerCount;
			}
		}


		/// <summary>
		/// Acts only when this license was applied and is still the manager's current one. The
		/// lookup for the session-timeout entry happens before Scheduler.JoinNode runs, and a
		/// session close is sent only when that lookup found an entry.
		/// </summary>
		public void Dispose()
		{
			if (this.Applied && this.manager.GetCurrent() == this)
			{
				bool flag = this.manager.Scheduler.ReplaceRegistry(ContextTree.ReplaceRegistry(74216)) != AddinDictionary.addressHandle;
				this.manager.Scheduler.JoinNode();
				if (flag)
				{
					this.manager.ExitOptions(this.bundle.SessionID);
				}
			}
		}


		public bool IsFreeMode()
		{
			return ProcessEventArgs.ReplaceRegistry(this);
		}


		public bool IsStdMode()
		{
			return ProcessEventArgs.ExitOptions(this);
		}


		public bool IsProMode()
		{
			return ProcessEventArgs.JoinNode(this);
		}

		/// <summary>
		/// Scheduler callback for the subscription renewal time; it runs the same check as the
		/// other expiration callbacks.
		/// </summary>
		private void OnSubscriptionRenewal()
		{
			this.Revalidate();
		}
    }
}
