using Seldevel.ExceptionManagement;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Seldevel.Licensing
{
    /// <summary>Ways users may respond when they are asked about how to remind themselves of maintenance issues.</summary>
    public enum MaintenanceReminderMode
    {
        /// <summary>
        /// These members have no explicit values. Keep new members at the end so the existing
        /// ordinals do not change.
        /// </summary>
        Always,
        /// <summary>
        /// The user never wants to be reminded.
        /// </summary>
        Never,
        /// <summary>
        /// The date passed to SetMaintenanceReminder is used with this mode.
        /// </summary>
        NotUntilDate
    }

    /// <summary>DI interface for JLicenseService used by client and server.
    /// </summary>
    public interface ILicenseService
    {
        /// <summary>
        /// Raised when a license is applied locally.
        /// </summary>
        event IxdaRex.MemoryLoader LicenseApplied;
        /// <summary>
        /// Raised when a license is applied on the remote side.
        /// </summary>
        event IxdaRex.MemoryLoader RemoteLicenseApplied;

        /// <summary>Used by client to attempt to locally validate a user entered key.  This doesn't make it
        /// active, but does check if they are allowed to use it and if any prerequisists for an Apply call
        /// are needed.</summary>
        bool CanApplyLicenseKey(string licenseKey, out IxdaRex.PcitureToken parsedKey, out string error);

        /// <summary>Validates the current license.</summary>
        ILicense ValidateLicense();

        /// <summary>Reads a license key in Hex format and tries to obtain a signature form the server.
        /// If successful, returns a wrapping License object</summary>
        /// <param name="licenseKey">The license key string.</param>
        /// <param name="username">User's name.</param>
        /// <param name="email">User's email.</param>
        /// <param name="overuseOverride">License to allow perpetual overuse</param>
        Task<ILicense> ValidateLicenseKey(string licenseKey, string username, string email, string overuseOverride);

        /// <returns>Will return null if we can't parse out licensing details</returns>
        Task<ILicense> HandlePowerUpUrl(Uri uri);

        /// <summary>
        /// Begin using the license, with requested mode, if license allows that mode.
        /// </summary>
        void ApplyLicense(string licenseID, LicenseStatusMode effectiveMode);

        /// <summary>Sets user has acknowledged when asked if they wish to continue in overuse mode.</summary>
        void ContinueOveruse(string licenseID);

        /// <summary>Refreshes this license file based on a new version downloaded from the licensing server</summary>
        void RefreshFromServer(string licenseID);

        /// <summary>
        /// May change effective mode to a new mode the user is entitled to use.
        /// </summary>
        /// <returns>Updated license object.</returns>
        ILicense ChangeEffectiveMode(LicenseStatusMode mode); 

        /// <summary>
        /// Use a license as a temp license/attempt to use a level of service that we're not entitled
        /// to that hasn't expired yet, but will next time the app starts.
        /// </summary>
        void ApplyLicenseOnRestart(string licenseID, LicenseStatusMode mode);

        /// <summary>Sets the mode the user is willing to be reminded later that their maintenance is out of date.</summary>
        /// <param name="date">If not null, and user sets to NotUntilDate, will set those userSettings to this time.</param>
        void SetMaintenanceReminder(MaintenanceReminderMode mode, DateTime? date = null);
        /// <summary>
        /// Returns the mode and date stored by SetMaintenanceReminder.
        /// </summary>
        MaintenanceReminderInfo GetMaintenanceReminderMode();
        
        /// <returns>The current license object</returns>
        ILicense GetCurrent();
        
        /// <summary>Returns detailed list of license information</summary>
        /// <param name="incBundleValues">Flag to incl values of bundle, publisher</param>
        /// <param name="includeKey">Include user-visible license key.</param>
        /// <returns>List of strings representent (key,value) and (key, (value, value, value))</returns>
        string[] GetDebugInfo(bool incBundleValues, bool includeKey);
    }
}
