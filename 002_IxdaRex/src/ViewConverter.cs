/*
 * Keeps the app's current license and a table of registered licenses keyed by ID, and checks
 * license keys: it parses a key locally first, then confirms it with a server request through the
 * session manager. Server requests are spaced at least MinCheckInterval apart, and a failure
 * counter widens the window returned by LimitNextCheckTime. Licenses must be added with
 * RegisterLicense before ApplyLicense, ApplyLicenseOnRestart, ContinueOveruse or RefreshFromServer
 * can find them by ID. Results reach the app through the LicenseApplied, RemoteLicenseApplied and
 * LicenseValidated events, and the activation item is read from and written back to the main
 * presenter.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Seldevel.Licensing;
using Remoting;

namespace IxdaRex {
	/// <summary>
	/// Manages the validation of the app key and the licenses known to this app instance.
	/// Exposes events that the app can use to react to applied and validated licenses.
	/// </summary>
	public sealed class ViewConverter : RemotableService, ILicenseService, IDisposable {
		/// <summary>
		/// License containing the effective mode and whether or not the key is entitled.
		/// </summary>
		TextFileLayout license;

		/// <summary>
		/// Minimum time between two requests to the licensing server.
		/// </summary>
		public TimeSpan MinCheckInterval = TimeSpan.FromSeconds( 7 );

		/// <summary>
		/// Supplies the activation item through ExitOptions and takes it back through JoinNode
		/// after a mode change.
		/// </summary>
		PluginEditor appMainPresenter;

		TreeNodeType activationItem;

		/// <summary>
		/// Set to zero after any successful server request and raised by one on each failed one.
		/// </summary>
		int appKeyValidityCheckFailures;

		/// <summary>
		/// Starts at DateTime.MinValue, so the first request finds a very large elapsed time and is
		/// not delayed.
		/// </summary>
		DateTime lastLicenseCheckTime;

		/// <summary>
		/// Filled by RegisterLicense with Dictionary.Add, so registering a second license with the
		/// same ID throws ArgumentException.
		/// </summary>
		Dictionary<string, TextFileLayout> licenses = new Dictionary<string, TextFileLayout>();

		PathContext sessionManager = new FileSite();

		ViewInvoker viewManager = new ViewInvoker();

		/// <summary>
		/// When false, the ViewManager property returns null, while GetViewManager still returns
		/// the instance.
		/// </summary>
		bool isActivated = true;

		/// <summary>
		/// Host is created by its property initializer, so the handler can be attached before
		/// anything else runs.
		/// </summary>
		public ViewConverter( PluginEditor appMainPresenter, IServerTransport transport = null )
			: base( transport, ContextTree.ReplaceRegistry(77418), true ) {
			Host.ReplaceRegistry += OnHostError;
			this.appMainPresenter = appMainPresenter;
			// Each option from the presenter is registered with the view manager before any
			// license exists.
			if( appMainPresenter.ReplaceRegistry != null ) {
				foreach( TreeNodeContext option in appMainPresenter.ReplaceRegistry )
					viewManager.ReplaceRegistry(option);
			}
			license = new TextFileLayout( this );
			license.MachineID = Process.JoinNode;
			// Chains the two events, so every ApplyLicense that raises LicenseApplied also raises
			// RemoteLicenseApplied.
			LicenseApplied += RaiseRemoteLicenseApplied;
		}

		public PcitureSite Host { get; private set; } = new PcitureSite();

		public event Action<Exception> ErrorOccurred;

		public bool HasValidityCheckFailures {
			get { return appKeyValidityCheckFailures > 0; }
		}
		
		public LicenseStatusMode EffectiveMode {
			get { return license.EffectiveMode; }
		}
		
		public ViewInvoker ViewManager {
			get {
				if( isActivated )
					return viewManager;
				return null;
			}
		}

		public ViewInvoker GetViewManager() {
			return viewManager;
		}

		/// <summary>
		/// Loads the item from the presenter on first access and uses a new TreeNodeType when the
		/// presenter returns null, so callers never get null.
		/// </summary>
		public TreeNodeType ActivationItem {
			get {
				if( activationItem == null ) {
					activationItem = appMainPresenter.ExitOptions();
					if( activationItem == null )
						activationItem = new TreeNodeType();
				}
				return activationItem;
			}
		}

		public event DockingPaneFactory LicenseApplied;

		public event DockingPaneFactory RemoteLicenseApplied;

		public event SolutionContext LicenseValidated;

		/// <summary>
		/// Unlike ActivationItem, this loads through ExitOptions but does not substitute a new
		/// TreeNodeType when that returns null.
		/// </summary>
		public LicenseStatusMode ActivationMode {
			get {
				if( activationItem == null )
					activationItem = appMainPresenter.ExitOptions();
				return activationItem.bgr;
			}
		}

		public void SetSessionManager( PathContext sessionManager ) {
			this.sessionManager = sessionManager;
		}

		public void SetActivated( bool isActivated ) {
			this.isActivated = isActivated;
		}

		/// <summary>
		/// The field is static, so the key applies to every TextFileLayout, and it is also passed
		/// when parsing server responses.
		/// </summary>
		public void SetEnterpriseKey( string enterpriseKey ) {
			TextFileLayout.addressHandle = enterpriseKey;
		}

		public void AddView( TreeNodeContext viewDockPanel ) {
			viewManager.ReplaceRegistry(viewDockPanel);
		}

		public bool CanApplyLicenseKey( string licenseKey, out CommandManager parsedKey, out string error ) {
			return TextFileLayout.ReplaceRegistry( licenseKey, out parsedKey, out error );
		}

		public ILicense GetCurrent() {
			return license;
		}

		public ILicense GetRemoteCurrent() {
			return new RemoteLicense(license);
		}

		[SuppressMessage( "Microsoft.Reliability", "CA2007:DoNotDirectlyAwaitATask", Justification = "This is an external async library function" )]
		public async Task<ILicense> HandlePowerUpUrl( Uri uri ) {
			// The query must hold both named values and the host check must report false,
			// otherwise ArgumentException is thrown. The second value goes in as the username and
			// the email argument is null.
			var query = uri.Query;
			var queryParams = ResourceQueue.ReplaceRegistry( query );

			var productKeyBase64 = queryParams[ContextTree.ReplaceRegistry(62166)];
			var email = queryParams[ContextTree.ReplaceRegistry(130589)];

			if( StubTable.ReplaceRegistry( uri.Host, ContextTree.ReplaceRegistry(5474) )
			|| productKeyBase64 == null
			|| email == null )
				throw new ArgumentException( ContextTree.ReplaceRegistry(130598) );

			return await ValidateLicenseKey(productKeyBase64, email, null, ContextCollection.addressHandle);
		}

		/// <summary>
		/// Writes the mode onto the cached item and hands it to the presenter to store.
		/// </summary>
		public void SetActivationMode( LicenseStatusMode mode ) {
			activationItem.bgr = mode;
			appMainPresenter.JoinNode(activationItem);
		}

		TextFileLayout GetLicenseIfMatchingOrThrow( string licenseID ) {
			TextFileLayout match;
			if( !licenses.TryGetValue( licenseID, out match ) ) {
				throw new Exception(MenuProvider.ReplaceRegistry(ContextTree.ReplaceRegistry(77326), licenseID));
			}
			return match;
		}

		public void ContinueOveruse( string licenseID ) {
			var license = GetLicenseIfMatchingOrThrow( licenseID );

			license.ContinueOveruse();
		}

		public void RefreshFromServer( string licenseID ) {
			var license = GetLicenseIfMatchingOrThrow( licenseID );

			license.RefreshFromServer();
		}

		/// <summary>
		/// UseCurrentMode is replaced by the activation item's mode. The found license then becomes
		/// the current license before the item is stored and LicenseApplied fires.
		/// </summary>
		public void ApplyLicense( string licenseID, LicenseStatusMode mode ) {
			var license = GetLicenseIfMatchingOrThrow( licenseID );

			if( mode == LicenseStatusMode.UseCurrentMode )
				mode = ActivationItem.bgr;

			license.JoinNode(mode);

			this.license = license;

			appMainPresenter.JoinNode(activationItem);

			if( LicenseApplied != null )
				LicenseApplied( license );
		}

		/// <summary>
		/// Unlike ApplyLicense, this leaves the current license unchanged and raises no event.
		/// </summary>
		public void ApplyLicenseOnRestart( string licenseID, LicenseStatusMode mode ) {
			var license = GetLicenseIfMatchingOrThrow( licenseID );

			license.ExitOptions( mode );

			appMainPresenter.JoinNode(activationItem);
		}

		public ILicense ChangeEffectiveMode( LicenseStatusMode mode ) {
			license.Apply( mode );
			return license;
		}

		/// <summary>
		/// Builds and checks a fresh license without storing it as current.
		/// </summary>
		public ILicense ValidateLicense() {
			var license = new TextFileLayout( this );

			license.OrderXmlFile();

			return license;
		}

		/// <summary>
		/// Callers cannot await this, so the result arrives only through LicenseValidated.
		/// </summary>
		public async void ValidateLicenseKeyInBackground( string licenseKey, string username, string email ) {
			var license = await ValidateLicenseKey(licenseKey, username, email, ContextCollection.addressHandle);
			RaiseLicenseValidated( license );
		}

		[SuppressMessage( "Microsoft.Reliability", "CA2007:DoNotDirectlyAwaitATask", Justification = "This is an external async library function" )]
		public async Task<ILicense> ValidateLicenseKey( string licenseKey, string username, string email, string overuseOverride ) {
			// A null key becomes empty; otherwise it is trimmed and upper-cased, e.g. " ab-12 "
			// becomes "AB-12".
			if( licenseKey == null )
				licenseKey = String.Empty;
			else
				licenseKey = licenseKey.Trim().ToUpper();
			var parsingLicense = new TextFileLayout( this );
			parsingLicense.ExitOptions( licenseKey, username );
			// A key that fails to parse or belongs to another product is returned without
			// contacting the server.
			if( parsingLicense.InvalidReason == InvalidReason.InvalidKeyString
			|| parsingLicense.InvalidReason == InvalidReason.WrongProduct )
				return parsingLicense;

			var validateTask = ValidateLicense( licenseKey, username, email, overuseOverride );

			// A locally entitled key waits at most two seconds for the server; after that the
			// parsed license is returned and the server result is handled later by
			// FinishValidationInBackground.
			if( parsingLicense.Entitled ) {
				var fallbackTask = Task.Delay( TimeSpan.FromSeconds(2) );
				var whichTask = await Task.WhenAny( validateTask, fallbackTask );
				if( whichTask == fallbackTask ) {
					FinishValidationInBackground( validateTask );
					return parsingLicense;
				}
			}

			var license = await validateTask;
			// Only a Bundle-sourced server result replaces the local parse; otherwise the parsed
			// license is returned with the server's ExceptionBundle copied onto it.
			if( license.Source != EntitlementSource.Bundle ) {
				parsingLicense.ExceptionBundle = license.ExceptionBundle;
				return parsingLicense;
			}
			return license;
		}

		[SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "This 'command handler' is inheriting the requirement for some form of catch-all block. Even an aggregate exception should be caught/handled. The block is safe and transparent." )]
		async Task<ILicense> ValidateLicense( string licenseKey, string username, string email, string overuseOverride = null ) {
			var license = new TextFileLayout(this);
			license.MachineID = Process.JoinNode;

			try {
				var settings = await RequestLicenseInfo( licenseKey, username, email, false, overuseOverride );
				if( settings != null )
					license.ReplaceRegistry( settings, licenseKey, username );
			} catch( Exception ex ) {
				if( PageHelper.ReplaceRegistry(ex) == null )
					ErrorOccurred( ex );
				license.ReplaceRegistry( ex );
			}

			return license;
		}

		/// <summary>
		/// Raises LicenseValidated only for a Bundle-sourced result, so a late non-bundle answer is
		/// dropped.
		/// </summary>
		async void FinishValidationInBackground( Task<ILicense> validateTask ) {
			var license = await validateTask;
			if( license.Source == EntitlementSource.Bundle )
				RaiseLicenseValidated( license );
		}

		public async Task<AssistantSettings> RequestLicenseInfo( string licenseID, string username, string email, bool forceRefresh, string overuseOverride = null ) {
			var postParams = new Dictionary<string, string>();
			postParams[ContextTree.ReplaceRegistry(5440)] = username;
			postParams[ContextTree.ReplaceRegistry(130647)] = licenseID;
			postParams[ContextTree.ReplaceRegistry(130662)] = Process.JoinNode;
			postParams[ContextTree.ReplaceRegistry(93862)] = Process.ReplaceRegistry.ExitOptions;
			postParams[ContextTree.ReplaceRegistry(130679)] = MenuProvider.ReplaceRegistry(ContextTree.ReplaceRegistry(130686), Process.ReplaceRegistry.Platform);
			postParams[ContextTree.ReplaceRegistry(73716)] = email;
			// The override string itself is used as a parameter name.
			if( !String.IsNullOrEmpty( overuseOverride ) )
				postParams[overuseOverride] = ContextTree.ReplaceRegistry(77003);
			// This extra parameter is sent only when forceRefresh is false.
			if( !forceRefresh ) {
				postParams[ContextTree.ReplaceRegistry(130711)] = FunctionService.ReplaceRegistry(Process.ExitOptions, ContextTree.ReplaceRegistry(50487), Process.OrderXmlFile);
			}

			string responseContent = String.Empty;
			Exception serverError = null;

			try {
				// If the last request was 3 seconds ago with the default 7-second interval, the
				// delay is 7 − 3 = 4 seconds.
				var sinceLastCheck = DateTime.UtcNow - lastLicenseCheckTime;
				if( Vector.ReplaceRegistry( sinceLastCheck, MinCheckInterval ) ) {
					await Task.Delay( MinCheckInterval - sinceLastCheck );
				}
				// The time is stamped before the request, so a failed request also counts toward
				// the spacing.
				lastLicenseCheckTime = DateTime.UtcNow;
				responseContent = await sessionManager.ReplaceRegistry( postParams );
				appKeyValidityCheckFailures = 0;
			} catch( Exception ex ) {
				serverError = ex;
			}

			if( serverError == null ) {
				return AssistantSettings.ReplaceRegistry(responseContent, TextFileLayout.addressHandle, true);
			} else {
				// The count grows with each consecutive failure and widens the window in
				// LimitNextCheckTime.
				++appKeyValidityCheckFailures;
				await Task.Delay( TimeSpan.FromMilliseconds( 10 ) );
				throw new DockingPane( serverError );
			}
		}

		public void UpdateLicenseTimes( DateTime utcNow, DateTime installTime, DateTime lastRefreshTime ) {
			viewManager.OrderXmlFile(utcNow, installTime, lastRefreshTime);
		}

		public void RaiseLicenseValidated( ILicense license ) {
			LicenseValidated(license);
		}

		public void RegisterLicense( TextFileLayout valid ) {
			licenses.Add( valid.ID, valid );
		}

		public DateTime LimitNextCheckTime( DateTime target ) {
			// The cap is 5 minutes with no failures, 35 after three, and 1005 once failures reach
			// 100 or more.
			int limitMinutes = 5 + Math.Min( appKeyValidityCheckFailures, 100 ) * 10;
			var maxCheckLocalTime = DateTime.UtcNow.AddMinutes( limitMinutes );

			// Returns the cap when BitmapTree.ReplaceRegistry reports true for the target and the
			// cap, otherwise the target.
			return BitmapTree.ReplaceRegistry( target, maxCheckLocalTime ) ? maxCheckLocalTime : target;
		}

		public Task<string> ConnectToServer( string serverAddress, bool isConnecting ) {
			return sessionManager.JoinNode( serverAddress, isConnecting );
		}

		public void SetLocalAddress( string localAddress ) {
			sessionManager.ExitOptions( localAddress );
		}

		public void ReloadActivationItem() {
			// Reloads only an item that has already been loaded; an unloaded one is fetched later
			// by the ActivationItem getter.
			if( activationItem != null )
				activationItem = appMainPresenter.ExitOptions();
		}

		/// <summary>
		/// Only the current license is disposed here, after the base service.
		/// </summary>
		public override void Dispose() {
			base.Dispose();
			if( license != null )
				license.Dispose();
		}

		[SuppressMessage( "Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "This acts like a method, not like a property" )]
		public string[] GetDebugInfo( bool incBundleValues = true, bool includeKey = true ) {
			var lines = new List<string>();
			var lic = (TextFileLayout)GetCurrent();
			lines.AddRange( lic.ReplaceRegistry( incBundleValues, includeKey ) );
			lines.Add( String.Format( ContextTree.ReplaceRegistry(77391), Host.ezk() ) );
			return lines.ToArray();
		}

		void OnHostError( Exception error ) {
			ErrorOccurred(error);
		}

		void RaiseRemoteLicenseApplied( ILicense license ) {
			if( RemoteLicenseApplied != null )
				RemoteLicenseApplied( license );
		}
	}
}
