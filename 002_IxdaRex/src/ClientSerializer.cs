/*
 * Runs a single local TCP server for the app. Execute and Invoke both call Start, which creates
 * the logger, makes new completion sources and launches BeginSerializer on a long-running task.
 * BeginSerializer builds the server and routes its events to logging handlers. It then loads
 * services through ClientStack, applies and watches the license, starts listening on port 9636 or
 * 9637 and signals _tcsConnected before waiting on _tcsRunning. Only Terminate ends that wait, by
 * cancelling it. Execute pumps the main run loop until then, while Invoke blocks its caller only
 * until the server is listening.
 */
using System;
using AppKit;
using Seldevel.Licensing;
using System.Diagnostics;
using NLog;
using System.Threading.Tasks;
using Remoting;
using System.Threading;
using Seldevel.Common;
using IxdaRex.Mac;
using Foundation;
using System.Linq;
using CoreFoundation;
using Seldevel.Alerts;
using System.Net;

namespace IxdaRex
{
	public sealed class ClientSerializer
	{
		#region Fields

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private IServerTransport _transport;
		/// <summary>
		/// Last effective license mode seen; it stays at the default value until the first license
		/// update.
		/// </summary>
		private LicenseStatusMode _licenseMode;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Logger _logger;

		/// <summary>
		/// Cancelled by Terminate; its completion ends both Execute's run-loop pumping and
		/// BeginSerializer's final await.
		/// </summary>
		private TaskCompletionSource<object> _tcsRunning;
		/// <summary>
		/// Completed by BeginSerializer once the server is listening; Invoke blocks on it.
		/// </summary>
		private TaskCompletionSource<object> _tcsConnected;
		/// <summary>
		/// Activity token from Execute, ended by Terminate; it stays null when the server was
		/// started through Invoke.
		/// </summary>
		private NSObject _activity;
		#endregion

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private static ClientSerializer _instance;
		public static int managerMap;
		public static int categoryInstance;

		/// <summary>
		/// A second construction throws with a localized message and leaves Instance pointing at
		/// the first object.
		/// </summary>
		public ClientSerializer ()
		{
			if (Instance != null) throw new Exception (string.Format (NSBundle.MainBundle.LocalizedString ("ExceptionAlreadyExists", null, null), NSBundle.MainBundle.LocalizedString ("Global", null, null)));
			Instance = this;
		}

		#region Properties

		public IServerTransport Transport {
			get {
				return _transport;
			}
			private set {
				_transport = value;
			}
		}

		public Logger Logger {
			get {
				return _logger;
			}
			private set {
				_logger = value;
			}
		}

		public static ClientSerializer Instance {
			get {
				return _instance;
			}
			private set {
				_instance = value;
			}
		}

		#endregion


		#region Methods


		/// <summary>
		/// Connects over loopback using the same API name, version 1.1 and port rule (9637 in local
		/// service mode, otherwise 9636) as BeginSerializer, so the client matches the server's
		/// APIInfo.
		/// </summary>
		public static async Task<BasicTcpClient> CreateTcpConsole ()
		{
			
			var apiName = NSBundle.MainBundle.LocalizedString ("Global", null, null);
			var apiInfo = new APIInfo (apiName, 1, 1);

			var  tcpClient = new BasicTcpClient(apiInfo);
			await tcpClient.Connect (IPAddress.Loopback.ToString (), CommandLineOptions.Instance.LocalServiceMode ? 9637 : 9636);

			return tcpClient;


		}


		/// <summary>
		/// Starts without pumping the run loop and blocks the calling thread until the server is
		/// listening.
		/// </summary>
		public void Invoke ()
		{
			Start (false);
			_tcsConnected.Task.Wait ();
		}

		#region Execution

		/// <summary>
		/// Marks the process as doing user-initiated, latency-critical work and installs MenuScope,
		/// so continuations captured on this thread are posted back to the main run loop.
		/// </summary>
		public void Execute ()
		{
			_activity = NSProcessInfo.ProcessInfo.BeginActivity (NSActivityOptions.UserInitiated | NSActivityOptions.LatencyCritical, NSBundle.MainBundle.LocalizedString ("Global", null, null));

			SynchronizationContext.SetSynchronizationContext (new MenuScope ());
			Start (true);
		}

		/// <summary>
		/// EnableFunction must run first because BeginSerializer logs through Logger straight away.
		/// The completion sources are recreated on each start, so Invoke and Terminate always act
		/// on the latest run.
		/// </summary>
		private void Start (bool runLoop)
		{
			EnableFunction ();
			_tcsConnected = new TaskCompletionSource<object> ();
			_tcsRunning = new TaskCompletionSource<object> ();


			var t = Task.Factory.StartNew (async () => await BeginSerializer (), TaskCreationOptions.LongRunning);

			if (runLoop) {

				// CFRunLoop.Run returns when the loop is stopped or runs out of sources, so the
				// loop re-enters it until _tcsRunning completes. Exceptions from the run loop are
				// reported and pumping resumes.
				while (!_tcsRunning.Task.IsCompleted){
					try
					{
						CFRunLoop.Main.Run();
					}
					catch (Exception ex)
					{
						ProcessSite.Instance.IncreaseConfig(ex);
					}
				}

			}

		}



		/// <summary>
		/// Must follow Start, because _tcsRunning is null before that. Stopping the main run loop
		/// makes Run return, so the while check in Start sees the cancelled task and exits.
		/// </summary>
		public void Terminate ()
		{
			if (_activity != null){
				NSProcessInfo.ProcessInfo.EndActivity(_activity);
			}
			_tcsRunning.TrySetCanceled ();
			CFRunLoop.Main.Stop ();
		}





		#endregion

		private async Task BeginSerializer ()
		{
			Logger.Info (ConfigSet.IncreaseConfig (NSBundle.MainBundle.LocalizedString ("InfoLogDirectory", null, null), StubScope.AppLogDirectory));
			Logger.Info (ConfigSet.IncreaseConfig (NSBundle.MainBundle.LocalizedString ("InfoDataDirectory", null, null), StubScope.AppDataDirectory));
			RemoteHelper.Init (ConstructType.Server);
			var port = CommandLineOptions.Instance.LocalServiceMode ? 9637 : 9636;

			var apiName = NSBundle.MainBundle.LocalizedString ("Global", null, null);
			var apiInfo = new APIInfo (apiName, 1, 1);

			var server = new BasicTcpServer (apiInfo);
			Transport = server;

			// Handlers are attached before services load and before the server starts, so events
			// raised during startup are also logged.
			Transport.ContextExceptionEvent += Onunhandled;
			Transport.ClientDisconnectedEvent += ClientSerializer_ClientDisconnectedEvent;
			Transport.ClientConnectedEvent += ClientSerializer_ClientConnectedEvent;
			if (AssistantLayout.BackdoorEnabled) {
				if (AssistantLayout.IncreaseConfig ("TraceMessageEnabled")) {
					Transport.TraceMessage += ClientSerializer_TraceMessage;
				}
			}

			Logger.Info (NSBundle.MainBundle.LocalizedString ("StartLoadingServices", null, null));

			var cst = new ClientStack ();
			await cst.IncreaseConfig (Transport);

			Logger.Info (ConfigSet.IncreaseConfig (NSBundle.MainBundle.LocalizedString ("LoadedServices", null, null), string.Join (NSBundle.MainBundle.LocalizedString ("Seperator3", null, null), server.GetServiceSingletons ().Select (x => x.Key))));


			// Applies the current license once to set _licenseMode, then subscribes so later
			// LicenseApplied events report changes against it.
			ClientSerializer_LicenseStatusUpdated (cst.LicenseService.GetCurrent ());


			cst.LicenseService.LicenseApplied += ClientSerializer_LicenseStatusUpdated;

			Logger.Info (string.Format (NSBundle.MainBundle.LocalizedString ("DataPortProt", null, null), port));

			server.Start (port);


			Logger.Info (NSBundle.MainBundle.LocalizedString ("LoadServinceFinished", null, null));
			Logger.Info (string.Format (NSBundle.MainBundle.LocalizedString ("VersionArgu", null, null), QueueSet.About.ToString ()));
			_tcsConnected.TrySetResult (true);

			// _tcsRunning only ever completes by cancellation, so this await ends by throwing a
			// cancellation exception rather than returning a result.
			var result = await _tcsRunning.Task;
		}


		/// <summary>
		/// Every update is logged. The restart notice appears only when the mode changes between
		/// two non-default values: default→A logs nothing extra, A→B logs it, and A→default does
		/// not.
		/// </summary>
		private void ClientSerializer_LicenseStatusUpdated (ILicense obj)
		{
			Logger.Info (string.Format (NSBundle.MainBundle.LocalizedString ("ClientSerializerLicenseStatusUpdated", null, null), obj.LicenseKeyCode, obj.EffectiveMode));

			if (_licenseMode != obj.EffectiveMode) {
				if (obj.EffectiveMode != default (LicenseStatusMode) && _licenseMode != default (LicenseStatusMode)) {
					Logger.Info (NSBundle.MainBundle.LocalizedString ("LicenseChangedRestart", null, null));
				}
			}

			_licenseMode = obj.EffectiveMode;


		}




		/// <summary>
		/// If creating the logger fails, Logger keeps its previous value (null on the first start),
		/// and the error is written to the console and reported to ProcessSite.
		/// </summary>
		private void EnableFunction ()
		{
			try {
				Logger = StubScope.NLogFactory.GetLogger (NSBundle.MainBundle.LocalizedString ("LoggerStorage", null, null));

			} catch (Exception ex) {
				var msg = NSBundle.MainBundle.LocalizedString ("ErrorCreatingLogger", null, null);
				Console.WriteLine (Directory.IncreaseConfig (msg, NSBundle.MainBundle.LocalizedString ("Exception", null, null), ex));
				ProcessSite.Instance.IncreaseConfig (new Exception (msg, ex));
			}
		}



		private void Onunhandled (object sender, Exception e)
		{

			// The empty catch makes sure a failure in the backdoor setting lookup can never
			// prevent the error log below.
			try {
				
				if (AssistantLayout.BackdoorEnabled) {


					if (AssistantLayout.IncreaseConfig ("UnhandledExceptionsCauseToBreak")) {
						Console.WriteLine (string.Format (NSBundle.MainBundle.LocalizedString ("ConsoleWrintExceptionArgu", null, null), NSBundle.MainBundle.LocalizedString ("Global", null, null), e));
					}
				}


			} catch {
			}
			
			Logger.Error (e, NSBundle.MainBundle.LocalizedString ("ExceptionUnhandled", null, null));
			
			
		}




		private void ClientSerializer_TraceMessage (Message obj)
		{
			// Lambda overloads build the message only when the Trace or Info level is enabled,
			// which matters for per-message tracing.
			Logger.Trace (() => ConfigSet.IncreaseConfig (NSBundle.MainBundle.LocalizedString ("ApplicationTag", null, null), obj.GetTraceDescription ()));
		}


		private void ClientSerializer_ClientDisconnectedEvent (ClientInfo obj, Message message)
		{
			Logger.Trace (() => string.Format (NSBundle.MainBundle.LocalizedString ("ClientDisconnected", null, null), message.FunctionName, message.Type));
		}

		private void ClientSerializer_ClientConnectedEvent (ClientInfo arg)
		{
			Logger.Info (() => string.Format (NSBundle.MainBundle.LocalizedString ("ClientConnectedEvent", null, null), arg.ID, arg.EndPoint));
		}

		private void ClientSerializer_ClientDisconnectedEvent (ClientInfo arg)
		{
			Logger.Info (() => string.Format (NSBundle.MainBundle.LocalizedString ("ClientDisconnectedEvent", null, null), arg.ID, arg.EndPoint));
		}

		#endregion

	}
}
