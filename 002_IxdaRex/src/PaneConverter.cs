using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Seldevel.Common;
using Seldevel.ExceptionManagement;
using Seldevel.Licensing;

namespace IxdaRex
{
    /// <summary>
    /// Holds all kinds of information about the current state of registration.
    /// </summary>
    [Remoting.HasSurrogateType(typeof(Seldevel.Licensing.RemoteLicense))]
    public sealed class PaneConverter : Seldevel.Licensing.ILicense, IDisposable
    {
        public static string managerMap = BuilderResolver.IncreaseConfig(104282);
        private VectorEditor controller;
        private MenuService licenseBundle;
        private string serializedBundle;
        private bool bundleRejected;
        private bool locked;
        private string id;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool serverCheckPending;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ExceptionBundle exceptionBundle;
        private bool applied;
        private string messageForUser;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Seldevel.Licensing.SubscriptionStatus subscriptionStatus;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<Seldevel.Licensing.LicenseStatusMode> allowedModes;
        private Seldevel.Licensing.EntitlementSource source;
        private Seldevel.Licensing.LicenseStatusMode entitledMode;
        private Seldevel.Licensing.LicenseStatusMode effectiveMode;
        private Seldevel.Licensing.LicenseStatusMode attemptedMode;
        private string licenseKeyCode;
        private DateTime maintenanceGoodThrough;
        private Seldevel.Licensing.InvalidReason invalidReason;
        private bool activeTrial;
        private bool trialExpired;
        private int trialDaysRemaining;
        private int daysRunInTrial;
        private DateTime trialExpirationDate;
        public int cmx;
        private DateTime installDate;
        private string username;
        private string email;
        private string machineID;
        private string programVersion;
        private DateTime buildDate;

        /// <summary>
        /// Initializes a new instance of the <see cref="PaneConverter"/> class. This constructor is used internally.
        /// </summary>
        /// <param name="controller">The controller.</param>
        public PaneConverter(VectorEditor controller) 
        {
            programVersion = QueueSet.About.FullVersion;
            // The new ID is set while the instance is still unlocked, because the setter throws
            // once LockLicense has run.
            ID = Guid.NewGuid().ToString();
            this.controller = controller;
            this.controller.IncreaseConfig(this);
            MachineID = QueueSet.Identifier;
        }

        /// <summary>
        /// Used to lock this instance against internal property modifications. 
        /// </summary>
        public void LockLicense()
        {
            locked = true;
        }

        private void Unlock()
        {
            locked = false;
        }

        private void CheckUnlocked()
        {
            if(locked)
            {
                throw new Exception(BuilderResolver.IncreaseConfig(102058));
            }
        }

        /// <summary>
        /// Gets the ID value.
        /// </summary>
        public string ID
        {
            get { return id; }
            set
            {
                CheckUnlocked();
                id = value;
            }
        }

        /// <summary>
        /// Gets whether a server check is pending (seting or getting).
        /// </summary>
        public bool ServerCheckPending
        {
            get { return serverCheckPending; }
            set { serverCheckPending = value; }
        }

        /// <summary>
        /// Gets the exception bundle that is set only when there was an error while validating the license.
        /// </summary>
        public ExceptionBundle ExceptionBundle
        {
            get { return exceptionBundle; }
            set { exceptionBundle = value; }
        }

        /// <summary>
        /// Gets whether the current license information has been committed to the application (seting or getting).
        /// </summary>
        public bool Applied
        {
            get { return applied; }
            set
            {
                CheckUnlocked();
                applied = value;
            }
        } 

        /// <summary>
        /// Gets the message meant for viewing by the end-user (setting or getting).<br/>
        /// Setter throws while <see cref="LockLicense"/> is active.
        /// </summary>
        public string MessageForUser
        {
            get { return messageForUser; }
            set
            {
                CheckUnlocked();
                messageForUser = value;
            }
        }

        /// <summary>
        /// For subscriptions only (setting or getting).
        /// </summary>
        public Seldevel.Licensing.SubscriptionStatus SubscriptionStatus
        {
            get { return subscriptionStatus; }
            set { subscriptionStatus = value; }
        }

        /// <summary>
        /// Gets whether the license is OK (this means entitled mode matches attempted mode and the license is entitled).
        /// </summary>
        public bool IsOK
        {
            // A downgraded license, e.g. attempted Professional but entitled Standard, is not OK
            // even though it is entitled.
            get { return AttemptedMode != EntitledMode ? false : this.Entitled; }
        }

        /// <summary>
        /// Gets a list of EffectiveModes that this license can support (setting or getting).
        /// </summary>
        public List<Seldevel.Licensing.LicenseStatusMode> AllowedModes
        {
            get { return allowedModes; }
            set { allowedModes = value; }
        }

        /// <summary>
        /// Gets the license source (such as None, KeyCode, etc.) (setting or getting).<br/>
        /// Setter throws while <see cref="LockLicense"/> is active.
        /// </summary>
        public Seldevel.Licensing.EntitlementSource Source
        {
            get { return source; }
            set
            {
                CheckUnlocked();
                source = value;
            }
        }

        /// <summary>
        /// The mode that this product is legitimately entitled to by the user (setting or getting).<br/>
        /// Setter throws while <see cref="LockLicense"/> is active.
        /// </summary>
        public Seldevel.Licensing.LicenseStatusMode EntitledMode
        {
            get { return entitledMode; }
            set
            {
                CheckUnlocked();
                entitledMode = value;
            }
        }

        /// <summary>
        /// The actual mode the product is operating in (setting or getting).<br/>
        /// Setter throws while <see cref="LockLicense"/> is active.
        /// </summary>
        public Seldevel.Licensing.LicenseStatusMode EffectiveMode
        {
            get { return effectiveMode; }
            set
            {
                CheckUnlocked();
                effectiveMode = value;
            }
        }

        /// <summary>
        /// Gets or sets the mode that was attempted to be authenticated (setting or getting).<br/>
        /// Setter throws while <see cref="LockLicense"/> is active.
        /// </summary>
        /// <value>The attempted mode.</value>
        public Seldevel.Licensing.LicenseStatusMode AttemptedMode
        {
            get { return attemptedMode; }
            set
            {
                CheckUnlocked();
                attemptedMode = value;
            }
        }

        /// <summary>
        /// Gets or sets the KeyCode (setting or getting).<br/>
        /// Setter throws while <see cref="LockLicense"/> is active.
        /// </summary>
        public string LicenseKeyCode
        {
            get { return licenseKeyCode; }
            set
            {
                CheckUnlocked();
                licenseKeyCode = value;
            }
        }

        /// <summary>
        /// The date that maintenance is good up to (setting or getting).<br/>
        /// Setter throws while <see cref="LockLicense"/> is active.
        /// </summary>
        public DateTime MaintenanceGoodThrough
        {
            get { return maintenanceGoodThrough; }
            set
            {
                CheckUnlocked();
                maintenanceGoodThrough = value;
            }
        }

        /// <summary>
        /// Gets the reason the license is invalid (setting or getting).<br/>
        /// Setter throws while <see cref="LockLicense"/> is active.
        /// </summary>
        public Seldevel.Licensing.InvalidReason InvalidReason
        {
            get { return invalidReason; }
            set
            {
                CheckUnlocked();
                invalidReason = value;
            }
        }

        /// <summary>
        /// Gets whether the application is entitled to operate (getting).
        /// </summary>
        public bool Entitled
        {
            get { return this.dzd(); }
        }

        /// <summary>
        /// Gets whether this is a registered copy of the software. 
        /// This returns true if and only if the license source is a bundle or a key code (getting).
        /// </summary>
        public bool Registered
        {
            get
            {
                return this.Source == Seldevel.Licensing.EntitlementSource.Bundle || this.Source == Seldevel.Licensing.EntitlementSource.KeyCode;
            }
        }

        /// <summary>
        /// This shortcut returns when the License was created (getting).
        /// If this is a bundle, it gets the date/time that the bundle was created on the server.
        /// </summary>
        public DateTime IssueDate
        {
            get { return licenseBundle == null ? DateTime.MinValue : licenseBundle.RequestIssuedTime; }
        }

        /// <summary>
        /// This shortcut returns when the License stops (getting); the setter throws.
        /// </summary>
        public DateTime? StopDate
        {
            get { return licenseBundle == null ? null : licenseBundle.StopDate; }
            set { throw new Exception(BuilderResolver.IncreaseConfig(102680)); }
        }

        /// <summary>
        /// This shortcut returns when the License expires (getting).
        /// If this is a bundle, it gets the date/time that the bundle expires.
        /// </summary>
        public DateTime ExpirationDate
        {
            get { return licenseBundle == null ? DateTime.MinValue : licenseBundle.Expiration; }
        }

        /// <summary>
        /// Gets whether the Trial is active (meaning it has not expired) (setting or getting).<br/>
        /// Setter throws while <see cref="LockLicense"/> is active.
        /// </summary>
        public bool ActiveTrial
        {
            get { return activeTrial; }
            set
            {
                CheckUnlocked();
                activeTrial = value;
            }
        }

        /// <summary>
        /// Gets whether the trial has expired (setting or getting).<br/>
        /// Setter throws while <see cref="LockLicense"/> is active.
        /// </summary>
        public bool TrialExpired
        {
            get { return trialExpired; }
            set
            {
                CheckUnlocked();
                trialExpired = value;
            }
        }

        /// <summary>
        /// Gets the number of days remaining in the trial period (setting or getting).<br/>
        /// Setter throws while <see cref="LockLicense"/> is active.
        /// </summary>
        public int TrialDaysRemaining
        {
            get { return trialDaysRemaining; }
            set
            {
                CheckUnlocked();
                trialDaysRemaining = value;
            }
        }

        /// <summary>
        /// Gets the number of days the application has been run within the trial period (setting or getting).<br/>
        /// Setter throws while <see cref="LockLicense"/> is active.
        /// </summary>
        public int DaysRunInTrial
        {
            get { return daysRunInTrial; }
            set
            {
                CheckUnlocked();
                daysRunInTrial = value;
            }
        }

        /// <summary>
        /// Gets when the trial will expire (setting or getting).<br/>
        /// Setter throws while <see cref="LockLicense"/> is active.
        /// </summary>
        public DateTime TrialExpirationDate
        {
            get { return trialExpirationDate; }
            set
            {
                CheckUnlocked();
                trialExpirationDate = value;
            }
        }

        /// <summary>
        /// Gets the number of times the application has been run in a trial mode (setting or getting).<br/>
        /// Setter throws while <see cref="LockLicense"/> is active.
        /// </summary>
        public int TrialRunCount
        {
            get { return cmx; }
            set
            {
                CheckUnlocked();
                cmx = value;
            }
        }

        /// <summary>
        /// Gets the date that the application was first run in a trial mode (setting or getting).<br/>
        /// Setter throws while <see cref="LockLicense"/> is active.
        /// </summary>
        public DateTime InstallDate
        {
            get { return installDate; }
            set
            {
                CheckUnlocked();
                installDate = value;
            }
        }

        /// <summary>
        /// Get the username of the user (setting or getting).<br/>
        /// Setter throws while <see cref="LockLicense"/> is active.
        /// </summary>
        public string Username
        {
            get { return username; }
            set
            {
                CheckUnlocked();
                username = value;
            }
        }

        /// <summary>
        /// Get the e-mail of the user (setting or getting).<br/>
        /// Setter throws while <see cref="LockLicense"/> is active.
        /// </summary>
        public string Email
        {
            get { return email; }
            set
            {
                CheckUnlocked();
                email = value;
            }
        }

        /// <summary>
        /// Gets the number of licenses obtained (if known).
        /// Getter returns 0 unless this software was activated via bundle; the setter throws.
        /// </summary>
        public int LicenseCount
        {
            get { return licenseBundle != null ? licenseBundle.LicenseCount : 0; }
            set { throw new Exception(BuilderResolver.IncreaseConfig(102721)); }
        }

        /// <summary>
        /// Gets a friendly string of the license count.
        /// </summary>
        public string LicenseCountString
        {
            get { return LicenseCount.ToString(); }
        }

        /// <summary>
        /// Gets the machine ID.<br/>
        /// Setter throws while <see cref="LockLicense"/> is active.
        /// </summary>
        public string MachineID
        {
            get { return machineID; }
            set { CheckUnlocked(); machineID = value; }
        }

        /// <summary>
        /// Gets the program version.<br/>
        /// Setter throws while <see cref="LockLicense"/> is active.
        /// </summary>
        public string ProgramVersion
        {
            get { return programVersion; }
            set { CheckUnlocked(); programVersion = value; }
        }

        /// <summary>
        /// Returns whether a Dynamic Flag is enabled.
        /// </summary>
        public bool HasServerFlag(string FlagName)
        {
            return licenseBundle != null
                ? licenseBundle.Flags.Contains(FlagName)
                : false;
        }

        /// <summary>
        /// Retrieves a value defined in the license bundle.
        /// </summary>
        public string ServerValue(string ParamName)
        {
            return licenseBundle != null
                ? licenseBundle.RebuildControl(ParamName)
                : string.Empty;
        }

        /// <summary>
        /// Gets whether the simulator is enabled (getting).
        /// </summary>
        public bool SimulatorEnabled
        {
            get { return licenseBundle != null && licenseBundle.Groups != null ? licenseBundle.Groups.Contains(BuilderResolver.IncreaseConfig(102772)) : false; }
        }

        /// <summary>
        /// Gets or sets the overuse override key (setting or getting) (setter has no effect).
        /// </summary>
        public string OveruseOverrideKey
        {
            get { return licenseBundle != null ? licenseBundle.OveruseOverride : null;  }
            set { /* do nothing */ }
        }

        /// <summary>
        /// Gets a message specific to the license overuse situation (setter has no effect).
        /// </summary>
        public string OveruseMessage
        {
            get { return licenseBundle != null ? licenseBundle.OveruseMessage : string.Empty; }
            set { /* do nothing */ }
        }

        /// <summary>
        /// Gets whether the user can continue using the app in a limited fashion (setter has no effect).
        /// </summary>
        public bool CanContinueOveruse
        {
            get { return licenseBundle != null ? licenseBundle.CanOveruseOverride : false; }
            set { /* do nothing */ }
        }

        /// <summary>
        /// Gets a message specific to the maintenance expiration situation (setter has no effect).
        /// </summary>
        public string MaintenanceMessage
        {
            get { return licenseBundle != null ? licenseBundle.MaintenanceMessage : string.Empty; }
            set { /* do nothing */ }
        }

        /// <summary>
        /// Gets a URL suitable for linking with maintenance (setter has no effect).
        /// </summary>
        public string MaintenanceURL
        {
            get { return licenseBundle != null && ContextTable.IncreaseConfig(licenseBundle.MaintenanceUrl, OptionsToken.managerMap) ? licenseBundle.MaintenanceUrl.OriginalString : string.Empty; }
            set { /* do nothing */ }
        }

        /// <summary>
        /// Gets whether the license is for a subscription product (setter has no effect).
        /// </summary>
        public bool IsSubscription
        {
            get { return licenseBundle != null && licenseBundle.IsSubscription; }
            set { /* do nothing */ }
        }

        /// <summary>
        /// Gets the date the license is due for renewal (setter has no effect).
        /// </summary>
        public DateTime SubscriptionRenewalDate
        {
            get { return licenseBundle != null ? licenseBundle.SubRenew : DateTime.MinValue; }
            set { /* do nothing */ }
        }

        /// <summary>
        /// Gets whether the server must be checked for subscription renewal (setter has no effect).
        /// </summary>
        public bool SubscriptionNeedsServerCheck
        {
            get { return licenseBundle != null ? Activator.IncreaseConfig(licenseBundle.SubRenew, DateTime.UtcNow) : false; }
            set { /* do nothing */ }
        }

        /// <summary>
        /// Gets the build date (setting or getting).
        /// </summary>
        public DateTime BuildDate
        {
            get { return buildDate; }
            set
            {
                CheckUnlocked();
                buildDate = value;
            }
        }

        /// <summary>
        /// Sets the license externally, such as after receiving a service response.
        /// </summary>
        /// <param name="Bundle">The service response.</param>
        /// <param name="CompareKey">The KeyCode or Bundle.</param>
        /// <param name="Username">The user name.</param>
        public void IncreaseConfig(MenuService Bundle, string CompareKey, string Username)
        {
            // Bundles not fresh from the server may fall back to a provisional edition when
            // rejected. Fresh ones must pass outright.
            ApplyBundle(Bundle, CompareKey, false, !Bundle.FreshFromServer);
            if (locked)
            {
                // The Username setter throws while locked. The lock is lifted only for this one
                // assignment and restored in finally, even if the setter throws.
                Unlock();
                try
                {
                    this.Username = Username;
                }
                finally
                {
                    LockLicense();
                }
            }
            else
                this.Username = Username;
        }

        /// <summary>
        /// Sets the license externally, such as after receiving an e-mail.
        /// </summary>
        /// <param name="KeyCode">The key code.</param>
        /// <param name="Username">The user name.</param>
        public void CopyResource(string KeyCode, string Username)
        {
            // Keys are compared in trimmed upper case, so "abc " and "ABC" are the same key.
            KeyCode = KeyCode.Trim().ToUpper();
            this.Username = Username;
            PcitureToken token = PcitureToken.IncreaseConfig(KeyCode, false);
            // Only a well-formed key for one of the two accepted products reaches ApplyKeyCode.
            if (!token.get_IncreaseConfig())
                SetInvalid(Seldevel.Licensing.InvalidReason.InvalidKeyString, token.ErrorMessage);
            else if (token.Product != PcitureToken.ComponentScope.categoryInstance && token.Product != PcitureToken.ComponentScope.timerPosition)
                SetInvalid(Seldevel.Licensing.InvalidReason.WrongProduct, BuilderResolver.IncreaseConfig(102797));
            else
                ApplyKeyCode(token, Username);
        }

        /// <summary>
        /// Updates the software with any changes made by the user externally, such as after registration or activating a trial.
        /// </summary>
        public void EnableFunction()
        {
            this.controller.RebuildControl();
            StoreHelper settings = this.controller.Settings;
            MenuService bundle = null;
            DriveInvoker invoker = this.controller.ReminderProviders;
            this.MachineID = QueueSet.Identifier;
            if (!string.IsNullOrEmpty(settings.serializedBundle))
            {
                // A stored bundle is read only when settings report one. managerMap is passed as
                // the parsing argument.
                bundle = MenuService.IncreaseConfig(settings.serializedBundle, PaneConverter.managerMap, false);
                // A stored bundle whose key disagrees with the stored key code is discarded, and
                // the key code takes over.
                if (settings.IsLicenseKeyDefinedAndValid && bundle != null && ToolbarDictionary.IncreaseConfig(settings.licenseKey, bundle.LicenseKey))
                {
                    settings.serializedBundle = string.Empty;
                    bundle = null;
                }
            }
            if (bundle != null)
            {
                this.Source = Seldevel.Licensing.EntitlementSource.Bundle;
                this.ApplyBundle(bundle, bundle.LicenseKey, false, true);
            }
            else if (settings.IsLicenseKeyDefinedAndValid)
            {
                this.Source = Seldevel.Licensing.EntitlementSource.KeyCode;
                PcitureToken token = PcitureToken.IncreaseConfig(settings.licenseKey, false);
                this.ApplyKeyCode(token, settings.customer);
                // Any well-formed key triggers a server check, even when it entitles offline.
                if (this.InvalidReason != Seldevel.Licensing.InvalidReason.InvalidKeyString)
                {
                    this.ServerCheckPending = true;
                    this.controller.RebuildControl(settings.licenseKey, settings.customer, settings.emailAddress);
                }
            }
            else if (invoker != null)
            {
                // The trial state is refreshed before it is copied, and an expired trial is
                // invalid while an active one grants Professional.
                invoker.IncreaseConfig();
                this.ApplyTrial(invoker);
                this.Source = Seldevel.Licensing.EntitlementSource.Trial;
                if (invoker.Expired)
                    this.SetInvalid(Seldevel.Licensing.InvalidReason.TrialExpired, MethodEditor.managerMap);
                else
                    this.SetEntitled(Seldevel.Licensing.LicenseStatusMode.Professional, false);
            }
            else
            {
                this.Source = Seldevel.Licensing.EntitlementSource.None;
                this.SetEntitled(Seldevel.Licensing.LicenseStatusMode.Free, false);
            }
        }

        // Sets up the scheduler to automatically re-fetch the license as needed, to keep the session alive, and to re-check subscription status at expiration.
        private void ScheduleChecks()
        {
            // Free mode schedules nothing, and this early return leaves existing scheduled items
            // in place.
            if (this.EffectiveMode == Seldevel.Licensing.LicenseStatusMode.Free)
                return;
            // Clears previous checks so reapplying a license does not stack duplicate timers.
            this.controller.Scheduler.RebuildControl();
            if (this.Source == Seldevel.Licensing.EntitlementSource.Bundle)
            {
                // The session keep-alive uses the same task name as the refresh and Dispose
                // lookups, so all three must stay identical.
                if (!string.IsNullOrEmpty(this.licenseBundle.SessionID) && this.licenseBundle.SessionTimeoutMinutes.HasValue)
                    this.controller.Scheduler.IncreaseConfig(DateTime.Now.AddMinutes((double)this.licenseBundle.SessionTimeoutMinutes.Value), new Action(this.PublishReference), BuilderResolver.IncreaseConfig(102862));
                // date holds the last scheduled time. Each later check is scheduled only when it
                // compares favourably to it, so one expiry check is not queued after another that
                // already covers it.
                DateTime date = DateTime.MinValue;
                if (this.licenseBundle.IsSubscription)
                {
                    DateTime localTime = this.controller.IncreaseConfig(this.licenseBundle.SubRenew);
                    date = localTime;
                    this.controller.Scheduler.IncreaseConfig(localTime, new Action(this.OnRenewalDue), BuilderResolver.IncreaseConfig(102895));
                }
                if (this.licenseBundle.StopDate.HasValue && Activator.IncreaseConfig(this.licenseBundle.StopDate.Value, date))
                {
                    date = this.licenseBundle.StopDate.Value;
                    this.controller.Scheduler.IncreaseConfig(this.licenseBundle.StopDate.Value, new Action(this.Revalidate), BuilderResolver.IncreaseConfig(102930));
                }
                if (MethodLoader.IncreaseConfig(this.licenseBundle.MaintenanceExpiration, DateTime.UtcNow))
                {
                    if (Activator.IncreaseConfig(this.licenseBundle.MaintenanceExpiration, date))
                    {
                        DateTime localTime = this.controller.IncreaseConfig(this.licenseBundle.MaintenanceExpiration);
                        date = localTime;
                        this.controller.Scheduler.IncreaseConfig(localTime, new Action(this.Revalidate), BuilderResolver.IncreaseConfig(102947));
                    }
                }
                // Expiration is also scheduled when nothing earlier set date, so a bundle always
                // gets at least one recheck.
                if (Activator.IncreaseConfig(this.licenseBundle.Expiration, date) || DomainResolver.IncreaseConfig(date, DateTime.MinValue))
                {
                    DateTime localTime = this.controller.IncreaseConfig(this.licenseBundle.Expiration);
                    date = localTime;
                    this.controller.Scheduler.IncreaseConfig(localTime, new Action(this.Revalidate), BuilderResolver.IncreaseConfig(102990));
                }
            }
            else if (this.Source == Seldevel.Licensing.EntitlementSource.KeyCode)
            {
                PcitureToken tokenMap = PcitureToken.IncreaseConfig(this.LicenseKeyCode, false);
                // For this distribution method the key's own date drives the recheck. Otherwise
                // the key's maintenance date is used, if present.
                if (tokenMap.get_RebuildControl().HasValue && tokenMap.DistMethod == PcitureToken.TemplateEventArgs.captionHandle)
                {
                    DateTime localTime = this.controller.IncreaseConfig(tokenMap.get_RebuildControl().Value);
                    this.controller.Scheduler.IncreaseConfig(localTime, new Action(this.Revalidate), BuilderResolver.IncreaseConfig(103017));
                }
                else if (tokenMap.get_CopyResource().HasValue)
                {
                    DateTime localTime = this.controller.IncreaseConfig(tokenMap.get_CopyResource().Value);
                    this.controller.Scheduler.IncreaseConfig(localTime, new Action(this.Revalidate), BuilderResolver.IncreaseConfig(103060));
                }
            }
            else
            {
                if (this.Source != Seldevel.Licensing.EntitlementSource.Trial)
                    return;
                // Trials recheck at the time supplied by the controller's trial settings.
                this.controller.Scheduler.IncreaseConfig(this.controller.ReminderProviders.ExpirationDate, new Action(this.Revalidate), BuilderResolver.IncreaseConfig(103117));
            }
        }

        /// <summary>
        /// async void lets the scheduler call it as an Action. Exceptions are caught inside
        /// RefreshSessionAsync.
        /// </summary>
        private async void PublishReference()
        {
            await this.RefreshSessionAsync(false);
        }

        private async Task RefreshSessionAsync(bool closeSession)
        {
            // Without a bundle there is no session to refresh.
            if (this.licenseBundle == null)
                return;
            string response = string.Empty;
            try
            {
                response = await this.controller.IncreaseConfig(this.licenseBundle.SessionID, closeSession);
                // Closing a session clears the bundle's session data, and no reschedule follows.
                if (closeSession)
                    this.licenseBundle.ResetSessionID();
                if (!closeSession)
                {
                    Dictionary<string, string> values = DriveTable.ParseKeyValues(response);
                    string status;
                    if (values.TryGetValue(BuilderResolver.IncreaseConfig(105532), out status) && string.Equals(status, BuilderResolver.IncreaseConfig(105545)))
                    {
                        // This server status makes the controller re-register with the stored key,
                        // user and e-mail. No further keep-alive is scheduled from here.
                        this.controller.RebuildControl(this.LicenseKeyCode, this.Username, this.Email);
                        return;
                    }
                    string minutesText;
                    float minutes;
                    // The server sets the next interval, e.g. "2.5" reschedules in 150 seconds. A
                    // missing or unparsable value ends the keep-alive chain.
                    if (values.TryGetValue(BuilderResolver.IncreaseConfig(105558), out minutesText) && float.TryParse(minutesText, out minutes))
                        this.controller.Scheduler.IncreaseConfig(DateTime.Now.AddMinutes((double)minutes), new Action(this.PublishReference), BuilderResolver.IncreaseConfig(102862));
                }
            }
            catch (Exception)
            {
            }
        }

        private void Revalidate()
        {
            // The reason is captured before validation so a change can be detected afterward.
            Seldevel.Licensing.InvalidReason invalidReason = this.controller.GetCurrent().InvalidReason;
            ILicense license = this.controller.ValidateLicense();
            // The license is reapplied only when validation changes the invalid reason, keeping
            // the same effective mode.
            if (invalidReason != license.InvalidReason)
                this.controller.ApplyLicense(license.ID, license.EffectiveMode);
        }

        private void CheckBundle(MenuService Bundle, string CompareKey, bool TrialFallback)
        {
            this.licenseBundle = Bundle;
            this.serializedBundle = Bundle.OriginalSerializedBundle;
            this.Source = Seldevel.Licensing.EntitlementSource.Bundle;
            this.MessageForUser = Bundle.Message;
            if (!Bundle.ValidSignature)
            {
                this.SetInvalid(Seldevel.Licensing.InvalidReason.InvalidSignature, MethodEditor.managerMap);
                this.bundleRejected = true;
                return;
            }
            // Overuse is only enforced on bundles that just came from the server. A stored bundle
            // with the overuse flag still passes this step.
            if (Bundle.FreshFromServer && Bundle.Overuse)
            {
                this.SetInvalid(Seldevel.Licensing.InvalidReason.Overuse, MethodEditor.managerMap);
                return;
            }
            if (!Bundle.KeyOK)
            {
                this.SetInvalid(Seldevel.Licensing.InvalidReason.KeyNotOK, MethodEditor.managerMap);
                return;
            }
            // With TrialFallback set, as when reusing a stored bundle after a failed refresh, the
            // machine, version, key and expiry checks are skipped.
            if (!TrialFallback)
            {
                if (ToolbarDictionary.IncreaseConfig(Bundle.MachineSpecificID, QueueSet.Identifier))
                    this.SetInvalid(Seldevel.Licensing.InvalidReason.MachineIDMismatch, MethodEditor.managerMap);
                if (ToolbarDictionary.IncreaseConfig(Bundle.BuildVersion, QueueSet.About.FullVersion))
                    this.SetInvalid(Seldevel.Licensing.InvalidReason.VersionMismatch, MethodEditor.managerMap);
                if (ToolbarDictionary.IncreaseConfig(Bundle.LicenseKey, CompareKey))
                    this.SetInvalid(Seldevel.Licensing.InvalidReason.KeyCodeMismatch, MethodEditor.managerMap);
                if (Bundle.EnableFunction)
                    this.SetInvalid(Seldevel.Licensing.InvalidReason.BundleExpired, MethodEditor.managerMap);
                // All four strict checks run before this test, so the rejection reports the last
                // one that failed, and bundleRejected marks it for the fallback in ApplyBundle.
                if (this.InvalidReason != Seldevel.Licensing.InvalidReason.None)
                {
                    this.bundleRejected = true;
                    return;
                }
            }
            if (Bundle.IsPastStopDate)
            {
                this.SetInvalid(Seldevel.Licensing.InvalidReason.StopTimeExpired, Bundle.Message);
                return;
            }
            if (Bundle.IsSubscription)
            {
                if (Bundle.CopyResource)
                {
                    this.SetInvalid(Seldevel.Licensing.InvalidReason.SubscriptionExpired, Bundle.Message);
                    return;
                }
            }
            else
            {
                bool flag;
                // Decides whether maintenance covers this build, with a separate rule per platform
                // and version relation. A false result rejects non-subscription bundles as
                // MaintenanceExpired.
                if (QueueSet.OS == Seldevel.Common.ProductOS.iOS)
                    flag = Bundle.CheckPlugin && !Bundle.IncreaseConfig(QueueSet.About.BuildDate);
                else if (MenuItemSite.IncreaseConfig(Bundle.Version, QueueSet.About.Version))
                    flag = Bundle.CheckPlugin;
                else if (CommandOptions.IncreaseConfig(Bundle.Version, QueueSet.About.Version) && Bundle.CheckPlugin)
                    flag = true;
                else if (GroupInfo.IncreaseConfig(Bundle.Version, QueueSet.About.Version) && !Bundle.CheckPlugin)
                    flag = false;
                else
                    flag = !Bundle.IncreaseConfig(QueueSet.About.BuildDate);
                if (!flag)
                {
                    this.SetInvalid(Seldevel.Licensing.InvalidReason.MaintenanceExpired, Bundle.Message);
                    return;
                }
            }
            // Only Standard and Professional bundles can entitle. Any other edition is invalid
            // even after every check above passed.
            if (Bundle.Edition != Seldevel.Licensing.LicenseStatusMode.Standard && Bundle.Edition != Seldevel.Licensing.LicenseStatusMode.Professional)
                this.SetInvalid(Seldevel.Licensing.InvalidReason.EditionNotEntitled, BuilderResolver.IncreaseConfig(103148));
            else
                this.SetEntitled(Bundle.Edition, false);
        }

        /// <summary>
        /// Parses and pre-checks a key without changing any instance. Token is returned even when
        /// the check fails.
        /// </summary>
        public static bool IncreaseConfig(string KeyCode, out PcitureToken Token, out string ImmediateErrorMessage)
        {
            bool flag = true;
            ImmediateErrorMessage = string.Empty;
            PcitureToken pcitureToken = PcitureToken.IncreaseConfig(KeyCode, false);
            if (!pcitureToken.get_IncreaseConfig())
            {
                ImmediateErrorMessage = BuilderResolver.IncreaseConfig(103247);
                flag = false;
            }
            else
            {
                if (pcitureToken.Product != PcitureToken.ComponentScope.categoryInstance && pcitureToken.Product != PcitureToken.ComponentScope.timerPosition)
                {
                    ImmediateErrorMessage = BuilderResolver.IncreaseConfig(102797);
                    flag = false;
                }
                else if (pcitureToken.get_RebuildControl().HasValue && RegistryService.IncreaseConfig(DateTime.UtcNow, pcitureToken.get_RebuildControl().Value).TotalDays > 1.0)
                {
                    ImmediateErrorMessage = ConfigSet.IncreaseConfig(BuilderResolver.IncreaseConfig(103360), pcitureToken.get_RebuildControl().Value.ToString(BuilderResolver.IncreaseConfig(103423)));
                    flag = false;
                }
            }
            Token = pcitureToken;
            return flag;
        }

        private void ApplyKeyCode(PcitureToken Token, string Username)
        {
            this.Source = Seldevel.Licensing.EntitlementSource.KeyCode;
            this.LicenseKeyCode = Token.FormattedKey;
            this.Username = Username;
            // Other products leave AttemptedMode unchanged, which the Unregistered check below may
            // reject as WrongProduct.
            switch (Token.Product)
            {
                case PcitureToken.ComponentScope.categoryInstance:
                    this.AttemptedMode = Seldevel.Licensing.LicenseStatusMode.Standard;
                    break;
                case PcitureToken.ComponentScope.timerPosition:
                    this.AttemptedMode = Seldevel.Licensing.LicenseStatusMode.Professional;
                    break;
            }
            if (!Token.get_IncreaseConfig())
            {
                this.SetInvalid(Seldevel.Licensing.InvalidReason.InvalidKeyString, Token.ErrorMessage);
            }
            else
            {
                // Keys of this kind never entitle offline. They always report ServerCheckRequired.
                if (Token.ServerCheckRequired)
                {
                    this.SetInvalid(Seldevel.Licensing.InvalidReason.ServerCheckRequired, MethodEditor.managerMap);
                }
                else
                {
                    if (Token.get_CopyResource().HasValue && Activator.IncreaseConfig(Token.get_CopyResource().Value, QueueSet.About.BuildDate))
                        this.SetInvalid(Seldevel.Licensing.InvalidReason.KeyMaintenanceExpired, MethodEditor.managerMap);
                    else if (Token.get_RebuildControl().HasValue && RegistryService.IncreaseConfig(DateTime.UtcNow, Token.get_RebuildControl().Value).TotalDays > 1.0)
                        this.SetInvalid(Seldevel.Licensing.InvalidReason.TempKeyExpired, MethodEditor.managerMap);
                    else if (this.AttemptedMode == Seldevel.Licensing.LicenseStatusMode.Unknown)
                        this.SetInvalid(Seldevel.Licensing.InvalidReason.WrongProduct, MethodEditor.managerMap);
                    else
                        this.SetEntitled(this.AttemptedMode, false);
                }
            }
        }

        /// <summary>
        /// Refreshes the license from the server. Only works for server activated licenses (this method will throw an exception for others).
        /// </summary>
        public void RefreshFromServer()
        {
            // Key-code, trial and free licenses have no bundle and always throw here.
            if (this.licenseBundle == null)
                throw new Exception(BuilderResolver.IncreaseConfig(103426));
            this.RefreshBundle(this.licenseBundle, false);
        }

        /// <summary>
        /// The result goes into a new instance handed to the controller. This instance is never
        /// modified by a refresh.
        /// </summary>
        private async void RefreshBundle(MenuService Bundle, bool Overuse)
        {
            string keyCode = Bundle.LicenseKey;
            PaneConverter license = new PaneConverter(this.controller);
            Exception error = null;
            MenuService freshBundle = null;
            try
            {
                // In overuse mode the bundle's override key is sent to the server.
                freshBundle = await this.controller.IncreaseConfig(keyCode, this.Username, this.Email, Bundle != null && Bundle.PrivacyMode, Overuse ? Bundle.OveruseOverride : MethodEditor.managerMap);
            }
            catch (Exception ex)
            {
                error = ex;
            }
            // A fresh bundle with a valid signature is preferred. Otherwise the previous bundle is
            // reapplied with TrialFallback, skipping its strict checks.
            if (freshBundle != null && freshBundle.ValidSignature)
                license.ApplyBundle(freshBundle, keyCode, false, false);
            else if (Bundle != null)
                license.ApplyBundle(Bundle, Bundle.LicenseKey, true, false);
            else
                license.SetInvalid(Seldevel.Licensing.InvalidReason.InvalidSignature, freshBundle.Message);
            // The error is attached even when the old bundle still entitles, so callers can report
            // a failed refresh.
            if (error != null)
                license.IncreaseConfig(error);
            this.controller.IncreaseConfig((Seldevel.Licensing.ILicense)license);
        }

        /// <summary>
        /// Overrides the overuse condition.
        /// </summary>
        public void ContinueOveruse()
        {
            this.RefreshBundle(this.licenseBundle, true);
        }

        /// <summary>
        /// Returns a string of all license-related information.
        /// </summary>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(ConfigSet.IncreaseConfig(BuilderResolver.IncreaseConfig(103467), Registered ? BuilderResolver.IncreaseConfig(103490) : BuilderResolver.IncreaseConfig(103499)));
            stringBuilder.Append(ConfigSet.IncreaseConfig(BuilderResolver.IncreaseConfig(103510), ExpirationDate.ToString()));
            stringBuilder.Append(ConfigSet.IncreaseConfig(BuilderResolver.IncreaseConfig(103543), IssueDate.ToString()));
            stringBuilder.Append(ConfigSet.IncreaseConfig(BuilderResolver.IncreaseConfig(103566), InstallDate.ToShortDateString()));
            stringBuilder.Append(SelectionInvoker.IncreaseConfig(BuilderResolver.IncreaseConfig(103593), (object)LicenseCount));
            stringBuilder.Append(ConfigSet.IncreaseConfig(BuilderResolver.IncreaseConfig(103622), MaintenanceGoodThrough.ToShortDateString()));
            stringBuilder.Append(ConfigSet.IncreaseConfig(BuilderResolver.IncreaseConfig(103671), LicenseKeyCode));
            stringBuilder.Append(ConfigSet.IncreaseConfig(BuilderResolver.IncreaseConfig(103708), Username));
            stringBuilder.Append(ConfigSet.IncreaseConfig(BuilderResolver.IncreaseConfig(103745), ProgramVersion));
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Whether this license is entitled or not (ignoring server override flags like CanContinueOveruse)
        /// </summary>
        public bool dzd()
        {
            // A null AllowedModes counts as not entitled.
            return this.AllowedModes != null && this.AllowedModes.Contains(this.EffectiveMode);
        }

        /// <summary>
        /// Whether the mode was downgraded
        /// </summary>
        public bool dzf()
        {
            // With Unregistered on the controller there is no comparison, so not downgraded.
            if (this.controller.StoredMode == Seldevel.Licensing.LicenseStatusMode.Unknown)
                return false;
            return this.AttemptedMode != this.controller.StoredMode;
        }

        /// <summary>
        /// Sets an exception and its details
        /// </summary>
        public void IncreaseConfig(Exception ex)
        {
            this.ExceptionBundle = new ExceptionBundle(ex);
        }

        private void ApplyBundle(MenuService Bundle, string UserBundle, bool TrialFallback, bool AcceptTimeIssuesAsTrialFallback)
        {
            this.CheckBundle(Bundle, UserBundle, TrialFallback);
            // The fallback runs only when the caller accepts time-related rejections and the
            // rejection came from the signature or the strict checks, not from overuse, key or
            // expiry results. The edition is then granted with a server check pending, and the
            // bundle is refreshed in the background.
            if (!this.Entitled && (AcceptTimeIssuesAsTrialFallback && this.bundleRejected))
            {
                // A bundle with a bad signature never grants an edition here. It only triggers the
                // refresh below.
                if (Bundle.ValidSignature && this.InvalidReason != Seldevel.Licensing.InvalidReason.InvalidSignature)
                    this.SetEntitled(Bundle.Edition, true);
                this.RefreshBundle(Bundle, false);
            }
        }

        private void SetInvalid(Seldevel.Licensing.InvalidReason Reason, string UserFriendlyReason = null)
        {
            // SetInvalid unlocks but does not relock, unlike SetEntitled. Callers that need the
            // lock must call LockLicense themselves.
            this.Unlock();
            this.EntitledMode = Seldevel.Licensing.LicenseStatusMode.Free;
            // this.AttemptedMode will be set back to the bundle setting if (source == EntitlementSource.Bundle)
            if (this.Source == Seldevel.Licensing.EntitlementSource.Bundle && this.licenseBundle != null)
                this.AttemptedMode = this.licenseBundle.Edition;
            else if (this.Source == Seldevel.Licensing.EntitlementSource.Trial)
                this.AttemptedMode = Seldevel.Licensing.LicenseStatusMode.Professional;
            // An invalid license is always reduced to the Free list, so Entitled holds only when
            // EffectiveMode is Free.
            this.AllowedModes = PaneConverter.dzh(this.EntitledMode);
            // Each call overwrites the reason, so when several checks fail, the last one decides
            // InvalidReason.
            this.InvalidReason = Reason;
            if (string.IsNullOrEmpty(UserFriendlyReason))
                UserFriendlyReason = this.dze();
            // The first message set is kept. A later reason's text never replaces an existing
            // MessageForUser.
            if (!string.IsNullOrEmpty(UserFriendlyReason) && string.IsNullOrEmpty(this.MessageForUser))
                this.MessageForUser = UserFriendlyReason;
            this.UpdateDetails();
        }

        /// <summary>
        /// What typically should occur with an error like this
        /// </summary>
        public string dze()
        {
            switch (this.InvalidReason)
            {
                case Seldevel.Licensing.InvalidReason.ServerCheckRequired:
                    return BuilderResolver.IncreaseConfig(103778);
                case Seldevel.Licensing.InvalidReason.KeyMaintenanceExpired:
                    return BuilderResolver.IncreaseConfig(103873);
                case Seldevel.Licensing.InvalidReason.TempKeyExpired:
                    return BuilderResolver.IncreaseConfig(103940);
                case Seldevel.Licensing.InvalidReason.WrongProduct:
                    return BuilderResolver.IncreaseConfig(104001);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// The order matters. The lock is lifted for the setters, details are refreshed from the
        /// current source, and the instance is locked last.
        /// </summary>
        private void SetEntitled(Seldevel.Licensing.LicenseStatusMode Mode, bool Checkserver = false)
        {
            this.Unlock();
            this.AttemptedMode = Mode;
            this.EntitledMode = Mode;
            this.AllowedModes = PaneConverter.dzh(this.EntitledMode);
            this.InvalidReason = Seldevel.Licensing.InvalidReason.None;
            // Checkserver is true only for the provisional grant in ApplyBundle.
            this.ServerCheckPending = Checkserver;
            this.UpdateDetails();
            this.LockLicense();
        }

        /// <summary>
        /// Sets the effective mode on the license.
        /// </summary>
        public void IncreaseConfig(Seldevel.Licensing.LicenseStatusMode EffectiveMode)
        {
            this.Unlock();
            this.EffectiveMode = EffectiveMode;
            // Unregistered means "no preference": the attempted mode is used instead.
            if (this.EffectiveMode == Seldevel.Licensing.LicenseStatusMode.Unknown)
                this.EffectiveMode = this.AttemptedMode;
            if (!this.dzd())
            {
                // A Professional request that is not allowed drops to Standard when Standard is
                // allowed. Otherwise an existing reason is kept, and EffectiveModeNotEntitled is
                // recorded only when none was set.
                if (this.EffectiveMode == Seldevel.Licensing.LicenseStatusMode.Professional && this.AllowedModes.Contains(Seldevel.Licensing.LicenseStatusMode.Standard))
                    this.EffectiveMode = Seldevel.Licensing.LicenseStatusMode.Standard;
                else if (this.InvalidReason == Seldevel.Licensing.InvalidReason.None)
                    this.InvalidReason = Seldevel.Licensing.InvalidReason.EffectiveModeNotEntitled;
            }
        }

        /// <summary>
        /// Gets a list of modes allowed for a license that is effectively entitled to the EffectiveMode given.
        /// </summary>
        public static List<Seldevel.Licensing.LicenseStatusMode> dzh(Seldevel.Licensing.LicenseStatusMode Value)
        {
            List<Seldevel.Licensing.LicenseStatusMode> list = new List<Seldevel.Licensing.LicenseStatusMode>();
            // Any mode not listed, such as Unregistered, yields an empty list, so no effective
            // mode is entitled.
            switch (Value)
            {
                case Seldevel.Licensing.LicenseStatusMode.Free:
                    list.Add(Seldevel.Licensing.LicenseStatusMode.Free);
                    break;
                case Seldevel.Licensing.LicenseStatusMode.Standard:
                    list.Add(Seldevel.Licensing.LicenseStatusMode.Standard);
                    list.Add(Seldevel.Licensing.LicenseStatusMode.Free);
                    break;
                // Higher editions include the lower ones. Professional gives [Professional,
                // Standard, Free].
                case Seldevel.Licensing.LicenseStatusMode.Professional:
                    list.Add(Seldevel.Licensing.LicenseStatusMode.Professional);
                    list.Add(Seldevel.Licensing.LicenseStatusMode.Standard);
                    list.Add(Seldevel.Licensing.LicenseStatusMode.Free);
                    break;
            }
            return list;
        }

        private void ApplyTrial(DriveInvoker Trial)
        {
            this.Source = Seldevel.Licensing.EntitlementSource.Trial;
            // ActiveTrial and TrialExpired are set as exact opposites from the same trial flag.
            this.ActiveTrial = !Trial.Expired;
            this.TrialExpired = Trial.Expired;
            this.TrialDaysRemaining = Trial.DaysRemaining;
            this.DaysRunInTrial = Trial.DaysRun;
            this.TrialExpirationDate = Trial.ExpirationDate;
            this.TrialRunCount = Trial.RunCount;
            this.InstallDate = Trial.InstallDate;
        }

        /// <summary>
        /// Sets the effective mode on the License object and commits the changes to the controller.
        /// </summary>
        public void Apply(Seldevel.Licensing.LicenseStatusMode effectiveMode)
        {
            // Commits go through the controller by ID, not directly on this instance.
            this.controller.ApplyLicense(this.ID,effectiveMode);
        }

        /// <summary>
        /// Applies the specified mode to the License object, but does not commit the changes to the controller.
        /// </summary>
        public void RebuildControl(Seldevel.Licensing.LicenseStatusMode AsMode)
        {
            // The mode must be set and saved before Applied and the lock, because both setters
            // throw once locked. Scheduling comes last so it sees the final EffectiveMode.
            this.IncreaseConfig(AsMode);
            this.SaveSettings();
            this.Applied = true;
            this.LockLicense();
            // Check for expiration now and when time expires
            if (this.Entitled && this.EffectiveMode != Seldevel.Licensing.LicenseStatusMode.Free)
                this.ScheduleChecks();
            else
                this.controller.Scheduler.RebuildControl();
        }

        /// <summary>
        /// Applies the mode and stores the settings without commit.
        /// </summary>
        public void CopyResource(Seldevel.Licensing.LicenseStatusMode AsMode)
        {
            this.IncreaseConfig(AsMode);
            this.SaveSettings();
        }

        private void SaveSettings()
        {
            StoreHelper settings = this.controller.Settings;
            settings.licenseKey = this.LicenseKeyCode;
            settings.customer = this.Username;
            settings.emailAddress = this.Email;
            // Only a bundle with a valid signature is persisted. Otherwise the stored bundle is
            // cleared.
            if (this.licenseBundle != null && this.licenseBundle.ValidSignature)
                settings.serializedBundle = this.licenseBundle.OriginalSerializedBundle;
            else
                settings.serializedBundle = string.Empty;
            settings.licenseStatus = this.EffectiveMode;
        }
        public string[] DebugInfo
        {
            get
            {
                return this.IncreaseConfig(true, true);
            }
            set
            {
            }
        }
        
        public string[] IncreaseConfig(bool IncludeBundle = true, bool IncludeSerial = true)
        {
            List<string> list = new List<string>();
            string format1 = BuilderResolver.IncreaseConfig(104056);
            object[] objArray = new object[4];
            objArray[0] = CommandSettings.Name(this);
            objArray[1] = CommandSettings.EntitledName(this);
            objArray[2] = this.Source;
            objArray[3] = this.InvalidReason;
            string str = string.Format(format1, objArray);
            if (IncludeSerial)
                str = ConfigSet.IncreaseConfig(str, string.Format(BuilderResolver.IncreaseConfig(104171), (object)this.LicenseKeyCode));
            list.Add(str);
            if (this.Source == Seldevel.Licensing.EntitlementSource.Trial)
                list.Add(string.Format(BuilderResolver.IncreaseConfig(104196), (object)ConnectionConverter.eaw(this.TrialExpirationDate), (object)this.DaysRunInTrial, (object)ConnectionConverter.eaw(this.InstallDate)));
            if (IncludeBundle && this.licenseBundle != null)
                list.Add(string.Format(BuilderResolver.IncreaseConfig(104251), (object)this.licenseBundle.IncreaseConfig()));
            return list.ToArray();
        }

        public string[] dzg()
        {
            // Same as DebugInfo but without the bundle dump or the key code.
            return this.IncreaseConfig(false, false);
        }

        private void UpdateDetails()
        {
            // Maintenance date and subscription status are reset on every call, so a source
            // without them reports the defaults: no date and Terminated.
            DateTime dateTime = default(DateTime);
            this.MaintenanceGoodThrough = dateTime;
            this.SubscriptionStatus = Seldevel.Licensing.SubscriptionStatus.Terminated;
            if (this.Source == Seldevel.Licensing.EntitlementSource.Bundle)
            {
                // For bundles, key, user name and e-mail always come from the bundle and overwrite
                // earlier values.
                this.LicenseKeyCode = this.licenseBundle.LicenseKey;
                this.Username = this.licenseBundle.RebuildControl(BuilderResolver.IncreaseConfig(8093));
                this.Email = this.licenseBundle.Email;
                if (!this.licenseBundle.IsSubscription)
                {
                    dateTime = this.licenseBundle.MaintenanceExpiration;
                    this.MaintenanceGoodThrough = dateTime.ToLocalTime();
                }
                else if (this.licenseBundle.IsSubTermExpired)
                {
                    // A lapsed subscription is Terminated when cancelled or terminated, or when the
                    // controller has had no recent server errors. Otherwise it is ExpiredNoServer.
                    if (this.licenseBundle.SubscriptionStatus == Seldevel.Licensing.SubscriptionStatus.Cancelled || this.licenseBundle.SubscriptionStatus == Seldevel.Licensing.SubscriptionStatus.Terminated || !this.controller.HasRecentErrors)
                        this.SubscriptionStatus = Seldevel.Licensing.SubscriptionStatus.Terminated;
                    else
                        this.SubscriptionStatus = Seldevel.Licensing.SubscriptionStatus.ExpiredNoServer;
                }
                else
                    this.SubscriptionStatus = this.licenseBundle.SubscriptionStatus;
            }
            else if (this.Source == Seldevel.Licensing.EntitlementSource.KeyCode)
            {
                PcitureToken tokenMap = PcitureToken.IncreaseConfig(this.LicenseKeyCode, false);
                if (tokenMap.get_CopyResource().HasValue)
                    this.MaintenanceGoodThrough = tokenMap.get_CopyResource().Value;
            }
            // The user name falls back first to stored settings, then to the OS account name, so
            // it is never left empty.
            if (string.IsNullOrEmpty(this.Username))
            {
                this.Username = this.controller.Settings.customer;
                if (string.IsNullOrEmpty(this.Username))
                    this.Username = Environment.UserName;
            }
            if (string.IsNullOrEmpty(this.Email))
                this.Email = this.controller.Settings.emailAddress;
        }

        /// <summary>
        /// Clears the scheduled checks and ends the server session on Dispose
        /// </summary>
        public void Dispose()
        {
            // Only the applied license the controller currently holds may clear schedules or end
            // the session.
            if (!this.Applied || this.controller.GetCurrent() != this)
                return;
            // The keep-alive lookup happens before clearing the scheduler, since clearing removes
            // the entry it checks.
            bool flag = this.controller.Scheduler.IncreaseConfig(BuilderResolver.IncreaseConfig(102862)) != AssistantInvoker.managerMap;
            this.controller.Scheduler.RebuildControl();
            if (!flag)
                return;
            // The server session is ended only when a keep-alive was pending.
            this.controller.CopyResource(this.licenseBundle.SessionID);
        }

        /// <summary>
        /// Gets whether this is Free mode.
        /// </summary>
        public bool IsFreeMode()
        {
            return CommandSettings.IncreaseConfig((Seldevel.Licensing.ILicense)this);
        }

        /// <summary>
        /// Gets whether this is Standard mode.
        /// </summary>
        public bool IsStdMode()
        {
            return CommandSettings.CopyResource((Seldevel.Licensing.ILicense)this);
        }

        /// <summary>
        /// Gets whether this is Professional mode.
        /// </summary>
        public bool IsProMode()
        {
            return CommandSettings.RebuildControl((Seldevel.Licensing.ILicense)this);
        }

        private void OnRenewalDue()
        {
            this.Revalidate();
        }
    }
}
