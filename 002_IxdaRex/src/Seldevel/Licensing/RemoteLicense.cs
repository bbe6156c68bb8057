/*
 * Holds a snapshot of license state copied from a PaneConverter and forwards license actions to an
 * ILicenseService. The copying constructor assigns every property through its setter and then
 * locks the object. After that, setters that call ThrowIfLocked throw, while the other setters
 * stay writable. Entitled, IsOK and Registered are worked out from the copied modes and source
 * rather than stored. Apply, ContinueOveruse and RefreshFromServer need a service handed in first
 * through IncreaseConfig(ILicenseService), because no constructor sets one.
 */
using IxdaRex;
using Remoting;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Seldevel.ExceptionManagement;

namespace Seldevel.Licensing
{
    [ConstructClass(ConstructType.Client)]
    public class RemoteLicense : ILicense, IDisposable
    {
        /// <summary>
        /// Set only by IncreaseConfig(ILicenseService) and null until then, so Apply,
        /// ContinueOveruse and RefreshFromServer throw a NullReferenceException if called earlier.
        /// </summary>
        private ILicenseService service;

        /// <summary>
        /// When true, every setter that calls ThrowIfLocked throws. LockLicense sets it, and the
        /// PaneConverter constructor calls LockLicense last. The parameterless constructor leaves
        /// it false.
        /// </summary>
        private bool locked;

        private bool activeTrial = false;

        /// <summary>
        /// Modes the license permits. dza tests EffectiveMode against this list, and a null list
        /// makes Entitled false.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<LicenseStatusMode> allowedModes;

        private bool applied = false;

        private DateTime buildDate;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool canContinueOveruse = false;

        private int daysRunInTrial;

        private LicenseStatusMode entitledMode;

        private LicenseStatusMode effectiveMode;

        private LicenseStatusMode attemptedMode;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ExceptionBundle exceptionBundle;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime expirationDate;

        private DateTime? stopDate;

        private string id;

        private DateTime installDate;

        private InvalidReason invalidReason;

        private bool isSubscription = false;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime issueDate;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int licenseCount;

        private string licenseKeyCode;

        private string machineId;

        private DateTime maintenanceGoodThrough;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string maintenanceMessage;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string maintenanceUrl;

        private string messageForUser;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string overuseMessage;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string overuseOverrideKey;

        private string programVersion;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool serverCheckPending = false;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool simulatorEnabled = false;

        private EntitlementSource source;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool subscriptionNeedsServerCheck = false;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime subscriptionRenewalDate;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SubscriptionStatus subscriptionStatus;

        private int trialDaysRemaining;

        private string email;

        private DateTime trialExpirationDate;

        private bool trialExpired = false;

        private int trialRunCount;

        private string username;

        private string[] debugInfo;

        /// <summary>
        /// True only for the Bundle and KeyCode sources. For example, Source = KeyCode takes the
        /// first branch, compares equal and yields true, while Source = Bundle goes straight to the
        /// else branch.
        /// </summary>
        public bool Registered
        {
            get
            {
                bool result;
                if (Source != EntitlementSource.Bundle)
                {
                    EntitlementSource source = Source;
                    result = (source == EntitlementSource.KeyCode);
                }
                else
                {
                    result = true;
                }
                return result;
            }
        }

        /// <summary>
        /// Delegates to dza, so this is true only when EffectiveMode appears in AllowedModes.
        /// </summary>
        public bool Entitled => dza();

        /// <summary>
        /// Needs both the attempted mode to equal the entitled mode and the effective mode to be
        /// allowed. For example, AttemptedMode equal to EntitledMode with EffectiveMode in
        /// AllowedModes gives true. If AttemptedMode differs, the result is false and AllowedModes
        /// is never consulted.
        /// </summary>
        public bool IsOK
        {
            get
            {
                bool result;
                if (AttemptedMode == EntitledMode)
                {
                    result = Entitled;
                }
                else
                {
                    result = false;
                }
                return result;
            }
        }

        public bool ActiveTrial
        {
            get
            {
                return activeTrial;
            }
            set
            {
                ThrowIfLocked();
                activeTrial = value;
            }
        }

        public List<LicenseStatusMode> AllowedModes
        {
            get
            {
                return allowedModes;
            }
            // Stores the caller's list reference as is, so later changes to that list change
            // Entitled. Like several other setters here, it skips the lock check.
            set
            {
                allowedModes = value;
            }
        }

        public bool Applied
        {
            get
            {
                return applied;
            }
            set
            {
                ThrowIfLocked();
                applied = value;
            }
        }

        public DateTime BuildDate
        {
            get
            {
                return buildDate;
            }
            set
            {
                ThrowIfLocked();
                buildDate = value;
            }
        }

        public bool CanContinueOveruse
        {
            get
            {
                return canContinueOveruse;
            }
            // Has no ThrowIfLocked call, so it stays writable after LockLicense, as do
            // ExceptionBundle, ExpirationDate, IssueDate, LicenseCount, the maintenance, overuse,
            // server-check, simulator and subscription setters.
            set
            {
                canContinueOveruse = value;
            }
        }

        public int DaysRunInTrial
        {
            get
            {
                return daysRunInTrial;
            }
            set
            {
                ThrowIfLocked();
                daysRunInTrial = value;
            }
        }

        public LicenseStatusMode EntitledMode
        {
            get
            {
                return entitledMode;
            }
            set
            {
                ThrowIfLocked();
                entitledMode = value;
            }
        }

        public LicenseStatusMode EffectiveMode
        {
            get
            {
                return effectiveMode;
            }
            set
            {
                ThrowIfLocked();
                effectiveMode = value;
            }
        }

        public LicenseStatusMode AttemptedMode
        {
            get
            {
                return attemptedMode;
            }
            set
            {
                ThrowIfLocked();
                attemptedMode = value;
            }
        }

        public ExceptionBundle ExceptionBundle
        {
            get
            {
                return exceptionBundle;
            }
            set
            {
                exceptionBundle = value;
            }
        }

        public DateTime ExpirationDate
        {
            get
            {
                return expirationDate;
            }
            set
            {
                expirationDate = value;
            }
        }

        /// <summary>
        /// Nullable, unlike the other dates, so the absence of a stop date is held as null.
        /// </summary>
        public DateTime? StopDate
        {
            get
            {
                return stopDate;
            }
            set
            {
                ThrowIfLocked();
                stopDate = value;
            }
        }

        public string ID
        {
            get
            {
                return id;
            }
            set
            {
                ThrowIfLocked();
                id = value;
            }
        }

        public DateTime InstallDate
        {
            get
            {
                return installDate;
            }
            set
            {
                ThrowIfLocked();
                installDate = value;
            }
        }

        public InvalidReason InvalidReason
        {
            get
            {
                return invalidReason;
            }
            set
            {
                ThrowIfLocked();
                invalidReason = value;
            }
        }

        public bool IsSubscription
        {
            get
            {
                return isSubscription;
            }
            set
            {
                ThrowIfLocked();
                isSubscription = value;
            }
        }

        public DateTime IssueDate
        {
            get
            {
                return issueDate;
            }
            set
            {
                issueDate = value;
            }
        }

        public int LicenseCount
        {
            get
            {
                return licenseCount;
            }
            set
            {
                licenseCount = value;
            }
        }

        /// <summary>
        /// Formats the count with int.ToString(), which uses the current culture.
        /// </summary>
        public string LicenseCountString => LicenseCount.ToString();

        public string LicenseKeyCode
        {
            get
            {
                return licenseKeyCode;
            }
            set
            {
                ThrowIfLocked();
                licenseKeyCode = value;
            }
        }

        public string MachineID
        {
            get
            {
                return machineId;
            }
            set
            {
                ThrowIfLocked();
                machineId = value;
            }
        }

        public DateTime MaintenanceGoodThrough
        {
            get
            {
                return maintenanceGoodThrough;
            }
            set
            {
                ThrowIfLocked();
                maintenanceGoodThrough = value;
            }
        }

        public string MaintenanceMessage
        {
            get
            {
                return maintenanceMessage;
            }
            set
            {
                maintenanceMessage = value;
            }
        }

        public string MaintenanceURL
        {
            get
            {
                return maintenanceUrl;
            }
            set
            {
                maintenanceUrl = value;
            }
        }

        public string MessageForUser
        {
            get
            {
                return messageForUser;
            }
            set
            {
                ThrowIfLocked();
                messageForUser = value;
            }
        }

        public string OveruseMessage
        {
            get
            {
                return overuseMessage;
            }
            set
            {
                overuseMessage = value;
            }
        }

        public string OveruseOverrideKey
        {
            get
            {
                return overuseOverrideKey;
            }
            set
            {
                overuseOverrideKey = value;
            }
        }

        public string ProgramVersion
        {
            get
            {
                return programVersion;
            }
            set
            {
                ThrowIfLocked();
                programVersion = value;
            }
        }

        public bool ServerCheckPending
        {
            get
            {
                return serverCheckPending;
            }
            set
            {
                serverCheckPending = value;
            }
        }

        public bool SimulatorEnabled
        {
            get
            {
                return simulatorEnabled;
            }
            set
            {
                simulatorEnabled = value;
            }
        }

        public EntitlementSource Source
        {
            get
            {
                return source;
            }
            set
            {
                ThrowIfLocked();
                source = value;
            }
        }

        public bool SubscriptionNeedsServerCheck
        {
            get
            {
                return subscriptionNeedsServerCheck;
            }
            set
            {
                subscriptionNeedsServerCheck = value;
            }
        }

        public DateTime SubscriptionRenewalDate
        {
            get
            {
                return subscriptionRenewalDate;
            }
            set
            {
                subscriptionRenewalDate = value;
            }
        }

        public SubscriptionStatus SubscriptionStatus
        {
            get
            {
                return subscriptionStatus;
            }
            set
            {
                subscriptionStatus = value;
            }
        }

        public int TrialDaysRemaining
        {
            get
            {
                return trialDaysRemaining;
            }
            set
            {
                ThrowIfLocked();
                trialDaysRemaining = value;
            }
        }

        public string Email
        {
            get
            {
                return email;
            }
            set
            {
                ThrowIfLocked();
                email = value;
            }
        }

        public DateTime TrialExpirationDate
        {
            get
            {
                return trialExpirationDate;
            }
            set
            {
                ThrowIfLocked();
                trialExpirationDate = value;
            }
        }

        public bool TrialExpired
        {
            get
            {
                return trialExpired;
            }
            set
            {
                ThrowIfLocked();
                trialExpired = value;
            }
        }

        public int TrialRunCount
        {
            get
            {
                return trialRunCount;
            }
            set
            {
                ThrowIfLocked();
                trialRunCount = value;
            }
        }

        public string Username
        {
            get
            {
                return username;
            }
            set
            {
                ThrowIfLocked();
                username = value;
            }
        }

        public string[] DebugInfo
        {
            get
            {
                return debugInfo;
            }
            set
            {
                // Clones the incoming array and stores whatever BitmapLoader.IncreaseConfig
                // returns for the clone. A null value throws at Clone. The getter hands out the
                // stored array itself.
                debugInfo = BitmapLoader.IncreaseConfig(value.Clone());
            }
        }

        /// <summary>
        /// Leaves the object unlocked with every field at its default, so all setters remain
        /// usable.
        /// </summary>
        public RemoteLicense()
        {
        }

        /// <summary>
        /// Copies each property through the public setters, which must happen before LockLicense
        /// because most of them call ThrowIfLocked; locking first would throw on the first guarded
        /// setter. A null license throws on the first read, and a null DebugInfo on the source
        /// throws in that setter.
        /// </summary>
        public RemoteLicense(PaneConverter license)
        {
            AllowedModes = license.AllowedModes;
            EffectiveMode = license.EffectiveMode;
            Applied = license.Applied;
            AttemptedMode = license.AttemptedMode;
            BuildDate = license.BuildDate;
            CanContinueOveruse = license.CanContinueOveruse;
            DaysRunInTrial = license.DaysRunInTrial;
            EntitledMode = license.EntitledMode;
            ExceptionBundle = license.ExceptionBundle;
            ExpirationDate = license.ExpirationDate;
            ID = license.ID;
            InstallDate = license.InstallDate;
            InvalidReason = license.InvalidReason;
            IsSubscription = license.IsSubscription;
            IssueDate = license.IssueDate;
            LicenseCount = license.LicenseCount;
            LicenseKeyCode = license.LicenseKeyCode;
            MachineID = license.MachineID;
            MaintenanceGoodThrough = license.MaintenanceGoodThrough;
            MaintenanceMessage = license.MaintenanceMessage;
            MaintenanceURL = license.MaintenanceURL;
            MessageForUser = license.MessageForUser;
            OveruseMessage = license.OveruseMessage;
            OveruseOverrideKey = license.OveruseOverrideKey;
            ProgramVersion = license.ProgramVersion;
            ServerCheckPending = license.ServerCheckPending;
            SimulatorEnabled = license.SimulatorEnabled;
            Source = license.Source;
            SubscriptionNeedsServerCheck = license.SubscriptionNeedsServerCheck;
            SubscriptionRenewalDate = license.SubscriptionRenewalDate;
            SubscriptionStatus = license.SubscriptionStatus;
            ActiveTrial = license.ActiveTrial;
            TrialDaysRemaining = license.TrialDaysRemaining;
            TrialExpirationDate = license.TrialExpirationDate;
            StopDate = license.StopDate;
            TrialExpired = license.TrialExpired;
            TrialRunCount = license.TrialRunCount;
            Username = license.Username;
            DebugInfo = license.DebugInfo;
            // Locks last, so later writes to lock-checked properties throw.
            LockLicense();
        }

        /// <summary>
        /// From outside the class, locking cannot be undone. Only the private UnlockLicense clears
        /// the flag.
        /// </summary>
        public void LockLicense()
        {
            locked = true;
        }

        private void UnlockLicense()
        {
            locked = false;
        }

        /// <summary>
        /// Runs first in each guarded setter, so a locked object's field is left unchanged when the
        /// exception is thrown. The message text comes from BuilderResolver.IncreaseConfig.
        /// </summary>
        private void ThrowIfLocked()
        {
            bool flag = locked;
            if (flag)
            {
                throw new Exception(BuilderResolver.IncreaseConfig(102058));
            }
        }

        /// <summary>
        /// Sends the license ID and the requested mode to the service. This object's own mode
        /// fields are not changed here.
        /// </summary>
        public void Apply(LicenseStatusMode effectiveMode)
        {
            service.ApplyLicense(ID, effectiveMode);
        }

        public void ContinueOveruse()
        {
            service.ContinueOveruse(ID);
        }

        /// <summary>
        /// Returns the stored DebugInfo array whatever includeAll is. It is the same array
        /// reference the property returns.
        /// </summary>
        public string[] IncreaseConfig(bool includeAll = true)
        {
            return DebugInfo;
        }

        /// <summary>
        /// Throws InvalidOperationException for any flag name. ServerValue below does the same for
        /// any parameter name.
        /// </summary>
        public bool HasServerFlag(string FlagName)
        {
            throw new InvalidOperationException();
        }

        public string ServerValue(string ParamName)
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Asks the service to refresh this ID. The values already copied into this object are not
        /// reloaded by this call.
        /// </summary>
        public void RefreshFromServer()
        {
            service.RefreshFromServer(ID);
        }

        /// <summary>
        /// Tests EffectiveMode, not AttemptedMode or EntitledMode, against AllowedModes, and a null
        /// list yields false rather than throwing. For example, AllowedModes = [A, B] with
        /// EffectiveMode = B gives true, and EffectiveMode = C gives false.
        /// </summary>
        public bool dza()
        {
            LicenseStatusMode licenseStatusMode = EffectiveMode;
            bool result;
            if (AllowedModes != null)
            {
                result = AllowedModes.Contains(licenseStatusMode);
            }
            else
            {
                bool flag = false;
                result = flag;
            }
            return result;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Supplies the service used by Apply, ContinueOveruse and RefreshFromServer. It does not
        /// check the lock, so it works after locking, and a later call replaces the earlier
        /// service.
        /// </summary>
        public void IncreaseConfig(ILicenseService licenseService)
        {
            service = licenseService;
        }

        /// <summary>
        /// Mode classification is handed to CommandSettings along with this instance. IsFreeMode,
        /// IsStdMode and IsProMode each call a different CommandSettings method.
        /// </summary>
        public bool IsFreeMode()
        {
            return CommandSettings.IncreaseConfig(this);
        }

        public bool IsStdMode()
        {
            return CommandSettings.CopyResource(this);
        }

        public bool IsProMode()
        {
            return CommandSettings.RebuildControl(this);
        }

        /// <summary>
        /// Lets a PaneConverter be used where a RemoteLicense is expected. Each conversion builds a
        /// new, locked copy through the copying constructor.
        /// </summary>
        public static implicit operator RemoteLicense(PaneConverter license)
        {
            return new RemoteLicense(license);
        }

        public static implicit operator PaneConverter(RemoteLicense license)
        {
            PaneConverter result = null;
            return result;
        }
    }
}
