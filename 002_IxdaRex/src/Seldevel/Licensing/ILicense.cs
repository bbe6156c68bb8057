using Seldevel.ExceptionManagement;
using System;
using System.Collections.Generic;

namespace Seldevel.Licensing
{
    /// <summary>
    /// Provides access to the client's current license. On the server side we will not
    /// try to validate the license at all, instead assuming it a valid client is talking
    /// to us.
    /// </summary>
    [Remoting.Contract(1)]
    public interface ILicense : IDisposable
    {
        /// <summary>The raw license ID, as the user provided it in validation</summary>
        [Remoting.Member(13)]
        string ID                             { get; set; }
        /// <summary>(ReadOnly) Is this provider able to validate and provide history for key?</summary>
        bool IsOK                             { get; }

        // License technicalities        
        /// <summary>Invalid key, signature invalid, (for bundles) build expired, (for keys) license
        /// expired, key and machine or (for bundles) version mismatch. </summary>
        [Remoting.Member(1)]
        EntitlementSource Source              { get; set; }

        /// <summary>(ReadOnly) is user RegisteredFor a paying version of IxdaRex</summary>
        bool Registered                       { get; }

        /// <summary>(ReadOnly) Is user Entitled to use a registered version?</summary>
        bool Entitled                          { get; }
                
        /// <summary>(ReadOnly once we've validated) max version level key is entitled to use. MaxLevelEntitled.
        /// Free mode will never happen in here - it will be represented by trial and zero</summary>
        [Remoting.Member(2)]
        LicenseStatusMode EntitledMode             { get; set; }

        /// <summary>(ReadOnly once Applied) Actual usable mode you are allowed to use based on the EntitledMode, LocallyAttempted mode,
        /// if you've used Trial before, the Simulator, if there's an overuse, etc.</summary>
        [Remoting.Member(4)]
        LicenseStatusMode EffectiveMode       { get; set; }

        /// <summary>Level of IxdaRex the client desires to use.
        /// Setting this to bad value will actually cause a change of one step towards entitled value.
        /// </summary>        
        [Remoting.Member(3)]
        LicenseStatusMode AttemptedMode       { get; set; }
        /// <summary>The number of days until trial expiration when in trial mode.  This is obviously volatile</summary>
        [Remoting.Member(17)]
        int TrialDaysRemaining           { get; set; }
        /// <summary>Number of days having run because of install or because of trial, whichever is 
        /// longer.</summary>
        [Remoting.Member(18)]
        int DaysRunInTrial               { get; set; }
        /// <summary>Date when client will no longer be able to use trial.</summary>
        [Remoting.Member(19)]
        DateTime TrialExpirationDate     { get; set; }

        /// <summary>If in an exception state, this is the exception with user-message and direct refs.</summary>
        ExceptionBundle ExceptionBundle       { get; }

        /// <summary>(ReadOnly) Is this license applied (active)?</summary>
        [Remoting.Member(27)]
        bool Applied { get; set; }

        /// <summary>Is a server verification verification automatically needed next startup?</summary>
        [Remoting.Member(14)]
        bool ServerCheckPending               { get; set; }

        /// <summary>The particular modes we may still attempt to obtain</summary>
        [Remoting.Member(15)]
        List<LicenseStatusMode> AllowedModes  { get; set; }

        /// <summary>Is this license for a non-subscription provided by a special trial key</summary>
        [Remoting.Member(5)]
        bool ActiveTrial                      { get; set; }

        /// <summary>Has the max amount of time allowed by the trial key (defined length
        /// and defined number of times run) elapsed?</summary>
        [Remoting.Member(16)]
        bool TrialExpired                     { get; set; }

        /// <summary>Number of times the program has been run in trial.</summary>
        [Remoting.Member(20)]
        int TrialRunCount          { get; set; }

        /// <summary>Date this license was first installed on the system.</summary>
        [Remoting.Member(21)]
        DateTime InstallDate                  { get; set; }

        /// <summary>Number of licenses bought purchased as a part of this license</summary>
        [Remoting.Member(28)]
        int LicenseCount { get; set; }

        /// <summary>(ReadOnly) LicenseCount formatted for use in user-messages.</summary>
        string LicenseCountString             { get; }

        /// <summary>The license key code.</summary>
        [Remoting.Member(12)]
        string LicenseKeyCode                 { get; set; }

        /// <summary>If license is a subscription or a regular license with subscription update, 
        /// this is either the subscription renewal date or the end of maintenance date.  
        /// NOW() means there's not a serious problem.</summary>
        [Remoting.Member(7)]
        DateTime MaintenanceGoodThrough       { get; set; }

        /// <summary>Hash fingerprint of the machine the license is valid for</summary>
        [Remoting.Member(25)]
        string MachineID           { get; set; }

        /// <summary>Human readable version number of last SD the license owner is entitled to receive</summary>
        [Remoting.Member(26)]
        string ProgramVersion      { get; set; }

        /// <summary>(ReadOnly) Date license was issued (Subscriptions get a new one every billing period)</summary>
        DateTime IssueDate                    { get; }

        /// <summary>(ReadOnly) Date license expires</summary>
        DateTime ExpirationDate               { get; }

        /// <summary>If known, the stop date of the license, past which it will not function.</summary>
        [Remoting.Member(30)]
        DateTime? StopDate         { get; set; }

        /// <summary>Gets a value indicating whether client can continue as usual if they press the good load button
        /// within a few mins.  This comes up w/ LAN lics.</summary>
        [Remoting.Member(34)]
        bool CanContinueOveruse    { get; set; }

        /// <summary>Client will see nag and tell the server (ate some point) of a key to enter that will allow an overuse
        /// license to be used for the earliest possible time of DateTime.Now, as newer ones will replace it.</summary>
        [Remoting.Member(40)]
        string OveruseOverrideKey  { get; set; }

        /// <summary>Localized message describing the overuse.</summary>
        [Remoting.Member(33)]
        string OveruseMessage      { get; set; }

        /// <summary>(ReadOnly) Flags certain properties of license as disallowing use.</summary>
        [Remoting.Member(11)]
        InvalidReason InvalidReason        { get; set; }

        /// <summary>If interesting and maintenance expired, this gives details why and what can be done.</summary>
        [Remoting.Member(35)]
        string MaintenanceMessage  { get; set; }

        /// <summary>Information the server wants to send</summary>
        [Remoting.Member(36)]
        string MessageForUser      { get; set; }

        /// <summary>URL to go to if the more static but localized message text style MaintenanceMessage wasn't
        /// sufficient.</summary>
        [Remoting.Member(37)]
        string MaintenanceURL      { get; set; }

        /// <summary>Username registered w/ IT or FE.</summary>
        [Remoting.Member(22)]
        string Username            { get; set; }

        /// <summary>Email registered with the license.</summary>
        [Remoting.Member(29)]
        string Email               { get; set; }

        /// <summary>Build date of the program.</summary>
        [Remoting.Member(24)]
        DateTime BuildDate         { get; set; }

        /// <summary>(ReadOnly) Is the simulator enabled?</summary>
        bool SimulatorEnabled                 { get; }

        /// <summary>If license is a subscription.</summary>
        [Remoting.Member(32)]
        bool IsSubscription                   { get; set; }

        // --- Stuff that comes back from server call - as does maintenance good-thru
        /// <summary>If IsSubscription is true this is the status.</summary>
        [Remoting.Member(23)]
        SubscriptionStatus SubscriptionStatus { get; set; }

        /// <summary>If subscription, the most recent renewal date.</summary>
        [Remoting.Member(38)]
        DateTime SubscriptionRenewalDate      { get; set; }

        /// <summary>Is a server verification verification automatically needed next startup?</summary>
        [Remoting.Member(39)]
        bool SubscriptionNeedsServerCheck     { get; set;  }

        /// <summary>Sets the effective mode and updates registry, though not the client object</summary>
        /// <param name="effectiveMode">Mode of effective mode.</param>
        void Apply(LicenseStatusMode effectiveMode);

        /// <summary>Sets user has acknowledged when asked if they wish to continue in overuse mode.</summary>
        void ContinueOveruse();

        /// <summary>Refreshes this license file based on a new version downloaded from the licensing server</summary>
        void RefreshFromServer();

        /// <summary>Not applicable to client, but should be supported by schema</summary>
        bool HasServerFlag(string FlagName);

        /// <summary>Not applicable to client, but should be supported by schema</summary>
        string ServerValue(string ParamName);

        /// <summary>Used w/ UI to debug problem w/ licensing</summary>
        [Remoting.Member(31)]
        string[] DebugInfo                     { get; set; }

        /// <summary>Locks the license so this process won't remove the overuse flag when
        /// it runs again.</summary>
        void LockLicense();
        
        /// <summary>
        /// Compares against the Free value of LicenseStatusMode, which is 100.
        /// </summary>
        bool IsFreeMode();
        /// <summary>
        /// Compares against Standard, which is 1.
        /// </summary>
        bool IsStdMode();
        /// <summary>
        /// Compares against Professional, which is 3.
        /// </summary>
        bool IsProMode();
    }

    /// <summary>Reasons a license file is invalid.</summary>
    [Remoting.Contract(1)]
    public enum InvalidReason
    {
        /// <summary>No known problems (warnings do not count as problems)</summary>
        None,
        /// <summary>Due to zipping problems, files may not be following the format we would expect.</summary>
        KeyNotOK,
        /// <summary>Signature is not valid</summary>
        InvalidSignature,
        /// <summary>Program is later than bundle expiration date.</summary>
        BundleExpired,
        /// <summary>Maintenance has expired on subscription, have not checked server in over 
        /// MaintenanceCheckInterval days.  Also set if major version is too new, perhaps provided
        /// by a bundle that you paid for or does not have serverside flag.</summary>
        MaintenanceExpired,
        /// <summary>Stop Date is defined and past</summary>
        StopTimeExpired,
        /// <summary>(Server preformed) most recent information indicates subscription has been terminated.</summary>
        SubscriptionExpired,
        /// <summary>You can't use this program as registered.</summary>
        EditionNotEntitled,
                
        /// <summary>
        /// Machine ID does not match required machine ID.  Sometimes a minor thing may change.
        /// Usually you have to live with this until a buyable change, but not always.
        /// </summary>
        MachineIDMismatch,
        
        /// <summary>
        /// License works, but does not meet required version criterion.
        /// </summary>
        VersionMismatch,
        
        /// <summary>
        /// License file lacks expected code.
        /// </summary>
        KeyCodeMismatch,

        /// <summary>
        /// The license string is not valid.
        /// </summary>
        InvalidKeyString,
        /// <summary>
        /// We have never managed to authenticate a key code.
        /// </summary>
        ServerCheckRequired,
        /// <summary>
        /// Subscription is OK but key has gone beyond its  cutoff
        /// </summary>
        KeyMaintenanceExpired,
        /// <summary>
        /// We're in a temp license and it's expired
        /// </summary>
        TempKeyExpired,
        /// <summary>
        /// The key does not apply to this product/version
        /// </summary>
        WrongProduct,
        /// <summary>
        /// The serial number you inserted is no longer valid because you've used
        /// the trial too many times or too long.
        /// </summary>
        TrialExpired,
        /// <summary>
        /// User has been using a single user license in a server configuration.
        /// </summary>
        Overuse,
        /// <summary>
        /// The EffectiveMode would not be allowed given the current entitled mode.
        /// </summary>
        EffectiveModeNotEntitled,
        /// <summary>
        /// An exception occured while validating the license
        /// </summary>
        ExceptionOccured,
    }

    /// <summary>
    /// License type of what source gave us a key.
    /// </summary>
    [Remoting.Contract(1)]
    public enum EntitlementSource
    {
        /// <summary>
        /// No entitlement source. As the first unnumbered member it has the value 0.
        /// </summary>
        None,
        /// <summary>
        /// These members have no explicit values, so inserting one shifts every later value.
        /// </summary>
        Bundle,
        /// <summary>
        /// The key came from a key code.
        /// </summary>
        KeyCode,
        /// <summary>
        /// The key came from a trial key.
        /// </summary>
        Trial,
    }

    /// <summary>
    /// Things the client will appreciate knowing about the server.
    /// </summary>
    [Remoting.Contract(1)]
    public enum SubscriptionStatus
    {
        /// <summary>
        /// The subscription is canceled, all is lost
        /// </summary>
        Terminated,
        /// <summary>
        /// The normal state.
        /// </summary>
        Active,
        /// <summary>
        /// The user has cancelled the auto-subscription processing, but the billing
        /// period hasn't expired yet so they're still entitled to receive their sale price.
        /// </summary>
        Cancelled,
        /// <summary>
        /// The user has had a payment failure on their account that we can't get ahold
        /// of.  They should be billed again shortly.
        /// </summary>
        Failed,
        /// <summary>
        /// The technical problem that this status represents made it impossible to get
        /// a confirmation from the server that the client's subscription status has not changed,
        /// and the local record is expired, or the time since they last checked exceeds the 
        /// allowed time.  This only occurs on clients.
        /// </summary>
        ExpiredNoServer
    }
    
    /// <summary>
    /// Different questions the client has to ask the user about the client.
    /// </summary>
    [Remoting.Contract(1)]
    public enum LicenseStatusMode
    {
        /// <summary>The invisible mode we're in until we know what real mode we're in.</summary>
        Unknown,
        /// <summary>First level product</summary>
        Standard = 1,
        /// <summary>Second level product.</summary>
        Professional = 3,
        /// <summary>Feature restricted version available without license</summary>
        Free = 100
    } 
}
