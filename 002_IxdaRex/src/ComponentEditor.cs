/*
 * Acts as the macOS application delegate and holds, in static members, the state the rest of the
 * app reads: the service objects, the license, the column definitions and every open trace and
 * summary window controller. DidFinishLaunching runs startup in a fixed order: it handles a
 * frozen-exception report or other running instances, chooses between an in-process engine and a
 * remote service, checks the license, opens the default squad and then restores saved windows. dsi
 * applies license rules and can close, freeze or reload windows, or end the process. The window
 * helpers create, position and focus windows within the edition limits. On the way out, window
 * states are saved through DisablePlugin before PingServer is disposed and LoadToolbox terminates.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using AppKit;
using CoreGraphics;
using Foundation;
using IxdaRex.Mac;
using NLog;
using Newtonsoft.Json;
using Seldevel.Licensing;
using Seldevel.Common;
using Seldevel.Controller;
using ScreenService;
using Seldevel.Settings;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.ViewModel;
using Seldevel.Alerts;
using Seldevel.Utility;
using System.Threading.Tasks;
using System.Threading;
using Seldevel.ExceptionManagement;
using CoreServices;
using System.Runtime.CompilerServices;
using LocalizationResources;

namespace IxdaRex
{
	public sealed partial class ComponentEditor : NSApplicationDelegate
	{
		/// <summary>
		/// These three multicast delegates are invoked by WillResignActive, WillBecomeActive and
		/// WillTerminate in that order. They change only through the add_/remove_ accessor pairs
		/// below, which swap them with a compare-and-exchange loop.
		/// </summary>
		private static Action resignActiveHandlers;
		private static Action becomeActiveHandlers;
		private static Action terminateHandlers;
		/// <summary>
		/// Assigned by LoadPlatformSettings during launch; ViewMenuItem calls Save on it directly,
		/// so it relies on launch having reached that step.
		/// </summary>
		private static SettingsFile settingsFile;
		/// <summary>
		/// Set only by LoadToolbox. Once it is true, ApplicationShouldTerminate answers Now, so the
		/// Terminate call that LoadToolbox makes from inside that method does not save the windows
		/// and defer again.
		/// </summary>
		private static bool isTerminating = false;
		/// <summary>
		/// Holds the latest dsi run started by OnLicenseApplied, so DidFinishLaunching can await it
		/// before reloading windows.
		/// </summary>
		private Task licenseCheckTask;
		/// <summary>
		/// Effective mode seen by the previous dsi run. It stays Unknown until the first run
		/// finishes, so the first check never counts as a mode change.
		/// </summary>
		private static LicenseStatusMode lastEffectiveMode = LicenseStatusMode.Unknown;

		public ComponentEditor()
		{
			// Published first, because static members pass Instance to MakeKeyAndOrderFront and
			// Terminate.
			Instance = this;
			DeviceSerializer.applicationWillFinishLaunching();
		}

		#region process management, global handles

		/// <summary>
		/// Rebuilt by RefreshConfigurationList with one entry (ID and name) per configuration that
		/// PingServer reports. It is cleared first, so no entries from an earlier refresh remain.
		/// </summary>
		public static readonly List<TextFileList> dn = new List<TextFileList>();

		public static ComponentEditor Instance { get; private set; }

		/// <summary>
		/// Read once from the main bundle's Info dictionary when the type initializes; used as the
		/// title of the license and limitation dialogs.
		/// </summary>
		public static string AppDisplayName { get; private set; } = NSBundle.MainBundle.InfoDictionary[new NSString(BuilderResolver.IncreaseConfig(946))].ToString();

		/// <summary>
		/// Gets the ping server instance if in local mode, or a proxy if in server mode.
		/// </summary>
		public static IPingServer PingServer { get; private set; }

		/// <summary>
		/// Gets the license service if in local mode, or a proxy if in server mode.
		/// </summary>
		public static ILicenseService LicenseService { get; private set; }

		/// <summary>
		/// Gets the alert system if in local mode, or a proxy if in server mode.
		/// </summary>
		public static IAlertSystem AlertSystem { get; private set; }

		/// <summary>
		/// Gets the screenshot service if in local mode, or a proxy if in server mode.
		/// </summary>
		public static IScreenService ScreenService { get; private set; }

		/// <summary>
		/// Asks LicenseService on every read, so it needs InitLocalServer or ConnectToService to
		/// have assigned LicenseService first.
		/// </summary>
		public static ILicense CurrentLicense
		{
			get { return LicenseService.GetCurrent(); }
		}

		public static ActionLoader AllStatDefs { get; private set; }

		public static TextFileType TargetColumnDefs { get; private set; }

		public static TextFileType SummaryColumnDefs { get; private set; }

		/// <summary>
		/// Holds every open trace and summary window controller. The two filtered properties below
		/// return new read-only lists, so callers may add to or remove from this list while they
		/// enumerate those results.
		/// </summary>
		public static List<PackageFactory> BaseTraceWindowControllers { get; private set; } = new List<PackageFactory>();

		public static ReadOnlyCollection<IconTable> TraceWindowControllers
		{
			get { return (from formEditor in BaseTraceWindowControllers.OfType<IconTable>() select formEditor).ToList().AsReadOnly(); }
		}

		public static ReadOnlyCollection<BitmapTable> SummaryWindowControllers
		{
			get { return (from formEditor in BaseTraceWindowControllers.OfType<BitmapTable>() select formEditor).ToList().AsReadOnly(); }
		}

		/// <summary>
		/// Gets the settings storage, whether connected to a separate service process or not
		/// </summary>
		public static SettingStorage SettingStorage { get; private set; }

		/// <summary>
		/// Fetches the client settings from SettingStorage on each read instead of caching them.
		/// </summary>
		public static GeneralSettings GeneralSettings
		{
			get { return SettingStorage.GetClientSettings().General; }
		}

		public static BuilderProvider PlatformSettings { get; private set; }

		public static NSObject ProcessActivity { get; private set; }

		/// <summary>
		/// Adds a handler without a lock. It reads the current delegate, combines it with a, and
		/// stores the result only if no other thread changed the field in between; otherwise it
		/// retries with the newer value.
		/// </summary>
		[SpecialName]
		public static void add_IncreaseConfig(Action a)
		{
			var a2 = resignActiveHandlers;
			Action a3;
			do
			{
				a3 = a2;
				// CompareExchange returns the value it found in the field. If that value is not
				// a3, another thread got there first and the loop runs again.
				a2 = Interlocked.CompareExchange(ref resignActiveHandlers, ((Action)Delegate.Combine(a3, a)), a2);
			} while (a2 != a3);
		}

		/// <summary>
		/// Same retry loop as the add accessor, using Delegate.Remove; removing a handler that is
		/// not in the chain leaves the chain unchanged.
		/// </summary>
		[SpecialName]
		public static void remove_IncreaseConfig(Action a)
		{
			var a2 = resignActiveHandlers;
			Action a3;
			do
			{
				a3 = a2;
				a2 = Interlocked.CompareExchange(ref resignActiveHandlers, ((Action)Delegate.Remove(a3, a)), a2);
			} while (a2 != a3);
		}

		[SpecialName]
		public static void add_RebuildControl(Action a)
		{
			var a2 = becomeActiveHandlers;
			Action a3;
			do
			{
				a3 = a2;
				a2 = Interlocked.CompareExchange(ref becomeActiveHandlers, ((Action)Delegate.Combine(a3, a)), a2);
			} while (a2 != a3);
		}

		[SpecialName]
		public static void remove_RebuildControl(Action a)
		{
			var a2 = becomeActiveHandlers;
			Action a3;
			do
			{
				a3 = a2;
				a2 = Interlocked.CompareExchange(ref becomeActiveHandlers, ((Action)Delegate.Remove(a3, a)), a2);
			} while (a2 != a3);
		}

		[SpecialName]
		public static void add_CopyResource(Action a)
		{
			var a2 = terminateHandlers;
			Action a3;
			do
			{
				a3 = a2;
				a2 = Interlocked.CompareExchange(ref terminateHandlers, ((Action)Delegate.Combine(a3, a)), a2);
			} while (a2 != a3);
		}

		[SpecialName]
		public static void remove_CopyResource(Action a)
		{
			var a2 = terminateHandlers;
			Action a3;
			do
			{
				a3 = a2;
				a2 = Interlocked.CompareExchange(ref terminateHandlers, ((Action)Delegate.Remove(a3, a)), a2);
			} while (a2 != a3);
		}

		/// <summary>
		/// False while DidFinishLaunching runs. Its finally block sets it to true even when startup
		/// fails or returns early, and dsi reads it to decide whether an empty window list should
		/// trigger ReloadWindows.
		/// </summary>
		public static bool HasFinishedLaunching { get; private set; }

		/// <summary>
		/// True only after ConnectToService finishes; InitLocalServer sets it to false.
		/// </summary>
		public static bool ConnectedToService { get; private set; }

		public static Logger Logger { get; private set; }

		//This method is invoked on the main thread to load, create, and set the state of the UI.
		public override async void DidFinishLaunching(NSNotification notification)
		{
			// The outer handler reports anything thrown by the inner catch itself. Each early
			// return below ends launch: the process quits, relaunches after a move, or only shows
			// a frozen-exception report.
			try
			{
				HasFinishedLaunching = false;

				//Do this first so other objects can get their logging instance when they load.
				try
				{
					Logger = StubScope.NLogFactory.GetLogger(BuilderResolver.IncreaseConfig(985));
				}
				catch (Exception ex)
				{
					ProcessSite.Instance.IncreaseConfig(new Exception(BuilderResolver.IncreaseConfig(1022), ex));
				}

				try
				{
					// When the process was started only to report a frozen exception, it shows
					// that report and skips all normal startup.
					if (ReportFrozenException())
						return;

					// True only when the user chose to quit this instance from the
					// duplicate-instance dialog.
					if (await CheckForOtherInstances())
					{
						LoadToolbox();
						return;
					}

					if (dsh())
						return; //Moved to the Applications folder and relaunching

					RegisterFileHandler();

					BeginProcessActivity();

					// A true result ends the process before any service is set up.
					if (await OutlineDesigner.IncreaseConfig())
					{
						LoadToolbox();
						return;
					}

					RemoteHelper.Init(Remoting.ConstructType.Client);

					// Assigns PingServer, LicenseService, AlertSystem, ScreenService and
					// SettingStorage; every later step reads them.
					await IncreaseConfig();

					RefreshConfigurationList();

					MenuItemContext.IncreaseConfig(BeginInvokeOnMainThread, ActivatorEditor.IncreaseConfig);

					// Subscribes before the first check, so each later license change runs dsi
					// again on the main thread.
					LicenseService.LicenseApplied += OnLicenseApplied;
					await dsi(CurrentLicense);

					LoadPlatformSettings();
					PingServer.SummaryListUpdated += OnSummaryListUpdated;
					PingServer.SettingsChangedEvent += OnSettingsChanged;

					// In service mode ConnectToService has already built these. They are loaded
					// again here, and both column sets are rebuilt from the new AllStatDefs,
					// replacing the earlier ones.
					var statDefs = await PingServer.GetAllHostStatDefs();

					AllStatDefs = new ActionLoader(statDefs);

					TargetColumnDefs = SolutionCollection.IncreaseConfig(MemoryCollection.categoryInstance, AllStatDefs);
					SummaryColumnDefs = SolutionCollection.IncreaseConfig(MemoryCollection.timerPosition, AllStatDefs);
					PingServer.SquadStartedRunning += OnSquadStartedRunning;
					// Reads the license again because dsi may have changed its effective mode.
					OpenDefaultSquad(LicenseService.GetCurrent().EffectiveMode);

					DockingPaneProvider.Initialize();
					MenuController.CreateInstanceIfNeeded();

					if (licenseCheckTask != null)
						//Wait for a pending license check so its dialogs and ours don't compete for the user's focus.
						await licenseCheckTask;

					ReloadWindows();

					await BookmarkProvider.IncreaseConfig(PlatformSettings, false);
				}
				catch (Exception ex)
				{
					// Any startup failure shows the fatal dialog and awaits its closing before the
					// process is terminated.
					var caughtException = ex;
					var fatalExceptionDialogClosedTask = new TaskCompletionSource<bool>();
					ProcessSite.Instance.IncreaseConfig(caughtException, false, null, fatalExceptionDialogClosedTask);
					bool result = await fatalExceptionDialogClosedTask.Task;
					LoadToolbox();
				}
				finally
				{
					HasFinishedLaunching = true;
				}
			}
			catch(Exception ex)
			{
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}

		/// <summary>
		/// Connects to the service when running beside a local service host or when the service is
		/// installed; otherwise runs the engine in this process.
		/// </summary>
		private async Task IncreaseConfig()
		{
			// Both branches assign the same five service properties and then run
			// SyncClientConfigurations.
			if (CommandLineOptions.Instance.LocalServiceMode || ServiceInfo.IsServiceInstalled)
				await ConnectToService();
			else
				await InitLocalServer();
		}

		private async Task InitLocalServer()
		{
			var clientStack = new ClientStack();
			await clientStack.IncreaseConfig(FormAttribute.managerMap);

			PingServer = clientStack.PingServer;
			AlertSystem = clientStack.AlertSystem;
			ScreenService = clientStack.ScreenService;
			LicenseService = clientStack.LicenseService;
			SettingStorage = clientStack.SettingStorage;

			// Needs PingServer, SettingStorage and the current license, so it runs only after all
			// the services are assigned.
			SyncClientConfigurations();
			ConnectedToService = false;
		}

		private async Task ConnectToService()
		{
			var remoteClient = await ClientSerializer.CreateTcpConsole();
			// Exceptions raised by the remote connection are reported through ProcessSite instead
			// of being thrown to the caller.
			remoteClient.ContextExceptionEvent += (sender, exception) => {
				ProcessSite.Instance.IncreaseConfig(exception);
			};

			// Remote trace messages are logged only when the backdoor is enabled and the named
			// switch check returns true.
			if (AssistantLayout.BackdoorEnabled && AssistantLayout.IncreaseConfig(BuilderResolver.IncreaseConfig(1916)))
				remoteClient.TraceMessage += message => {
					Logger.Trace(() => ConfigSet.IncreaseConfig(BuilderResolver.IncreaseConfig(2063), message.GetTraceDescription()));
				};

			// Each proxy is built from the ID the remote client reports for a named singleton
			// service.
			PingServer = new PartitionLoader(remoteClient.GetSingletonServiceIDByName(BuilderResolver.IncreaseConfig(1955)), remoteClient);
			var licenseServiceUUID = remoteClient.GetSingletonServiceIDByName(BuilderResolver.IncreaseConfig(1978));
			var licenseService = new DockingPaneContext(licenseServiceUUID, remoteClient);
			LicenseService = licenseService;
			// Awaited before the SettingStorage line, which reads the current effective mode from
			// LicenseService.
			var license = await licenseService.IncreaseConfig();
			AlertSystem = new RemoteAlertSystem(remoteClient.GetSingletonServiceIDByName(BuilderResolver.IncreaseConfig(2009)), remoteClient);
			ScreenService = new ProcessDictionary(remoteClient.GetSingletonServiceIDByName(BuilderResolver.IncreaseConfig(2034)), remoteClient);
			SettingStorage = new SettingStorage(LicenseService.GetCurrent().EffectiveMode, SolutionHelper.dux);

			SyncClientConfigurations();

			var statDefs = await PingServer.GetAllHostStatDefs();
			AllStatDefs = new ActionLoader(statDefs);
			// Built from ClientScope.managerMap, then given AllStatDefs through StatDefs.
			TargetColumnDefs = SolutionCollection.IncreaseConfig(MemoryCollection.categoryInstance, ClientScope.managerMap);
			TargetColumnDefs.StatDefs = AllStatDefs;
			SummaryColumnDefs = SolutionCollection.IncreaseConfig(MemoryCollection.timerPosition, ClientScope.managerMap);
			SummaryColumnDefs.StatDefs = AllStatDefs;

			ConnectedToService = true;
		}

		private void SyncClientConfigurations()
		{
			// Merges the server's configurations into the saved client settings. New IDs are
			// added, known IDs are updated, and IDs the server no longer reports are removed. For
			// example, with a server holding {A,B} and saved {B,C} under Professional, the saved
			// list becomes updated B plus new A, and C is dropped.
			var clientSettings = SettingStorage.GetClientSettings();

			var uiConfigs = PingServer.GetConfigurations();
			// Editions other than Professional keep only a converted copy of the first
			// configuration. For example, three server configurations under Standard leave one,
			// and the cleanup loop below then removes the saved entries for the other two.
			if (uiConfigs.Length > 1 && CurrentLicense.EffectiveMode != LicenseStatusMode.Professional)
				uiConfigs = new BaseConfiguration[] { ActivityStack.IncreaseConfig(uiConfigs[0]) };

			foreach (var uiConfig in uiConfigs)
			{
				var savedConfig = clientSettings.Configurations.FirstOrDefault(c => RegistrySerializer.IncreaseConfig(c.ID, uiConfig.ID));

				if (savedConfig == null)
				{
					var sharedSettings = ActionStack.IncreaseConfig(uiConfig.Shared);
					savedConfig = new ClientConfiguration(sharedSettings);
					savedConfig.ID = uiConfig.ID;
					savedConfig.Name = uiConfig.Name;
					clientSettings.Configurations.Add(savedConfig);
				}
				else
				{
					savedConfig.Shared = uiConfig.Shared;
					savedConfig.DisplaySettings.BaseConfiguration = ActivityStack.IncreaseConfig(uiConfig);
				}
			}

			// Walks backwards so RemoveAt does not shift the indices that are still to be visited.
			for (var i = clientSettings.Configurations.Count - 1; i >= 0; --i)
			{
				var config = uiConfigs.FirstOrDefault(c => RegistrySerializer.IncreaseConfig(c.ID, clientSettings.Configurations[i].ID));
				if (config == null)
					clientSettings.Configurations.RemoveAt(i);
			}

			SettingStorage.SaveClientSettings(clientSettings);
		}

		private bool ReportFrozenException()
		{
			// Returns true whenever the option is set, even when decoding fails, so
			// DidFinishLaunching stops normal startup. The option carries Base64-encoded UTF-8
			// JSON of an ExceptionBundle.
			if (string.IsNullOrEmpty(CommandLineOptions.Instance.HandleFrozenException))
				return false;

			int? processID = null;

			try
			{
				var exceptionJson = Encoding.UTF8.GetString(Convert.FromBase64String(CommandLineOptions.Instance.HandleFrozenException));
				var exceptionBundle = JsonConvert.DeserializeObject<ExceptionBundle>(exceptionJson);

				// Uses the first data entry that has the key. If Int32.Parse throws on a bad
				// value, the catch below reports that failure instead, and the bundle itself is
				// not reported.
				foreach (var data in exceptionBundle.ExceptionData) {
					if (data.ContainsKey(BuilderResolver.IncreaseConfig(590))) {
						var pidString = data [BuilderResolver.IncreaseConfig(590)];
						var pid = Int32.Parse(pidString);
						processID = pid;
						break;
					}
				}

				ProcessSite.Instance.IncreaseConfig(exceptionBundle, false, null, null, processID);
			}
			catch (Exception ex)
			{
				// The decoding or parsing failure is attached to the Data of a new exception, and
				// that new exception is reported in its place.
				var outerEx = new ReferenceOptions();
				outerEx.Data.Add(BuilderResolver.IncreaseConfig(621), ex);

				ProcessSite.Instance.IncreaseConfig(outerEx, false);
			}

			return true;
		}

		private Task<bool> CheckForOtherInstances()
		{
			//Avoid running startup logic and displaying UI elements if we're a second process, etc
			if (CommandLineOptions.Instance.ServiceMode)
				return Task.FromResult(false);

			var taskCompletionSource = new TaskCompletionSource<bool>();
			var otherInstances = NSWorkspace.SharedWorkspace.RunningApplications.Where(a => RegistrySerializer.IncreaseConfig(a.BundleIdentifier, NSBundle.MainBundle.BundleIdentifier) && a.ProcessIdentifier != NSProcessInfo.ProcessInfo.ProcessIdentifier).ToList();

			if (otherInstances.Count == 0)
				return Task.FromResult(false);

			// The dialog runs later on the main thread, and the returned task completes from
			// there.
			BeginInvokeOnMainThread(delegate()
				{
					NSRunningApplication.CurrentApplication.Activate(NSApplicationActivationOptions.ActivateIgnoringOtherApps);
					// Options 0 and 1 are always offered. Option 2 exists only with the backdoor
					// enabled, and it reaches the final branch, so this instance launches
					// alongside the others.
					var options = new List<FormEditor<int>>() { FormEditor<int>.IncreaseConfig(BuilderResolver.IncreaseConfig(2096), 0), FormEditor<int>.IncreaseConfig(BuilderResolver.IncreaseConfig(2117), 1) };
					if (AssistantLayout.BackdoorEnabled) options.Add(new FormEditor<int>(BuilderResolver.IncreaseConfig(1178), 2));
					var index = ViewService.IncreaseConfig(BuilderResolver.IncreaseConfig(2162), BuilderResolver.IncreaseConfig(2360), NSAlertStyle.Critical, options.ToArray());

					if (index == 0)
					{
						taskCompletionSource.SetResult(true);
						LoadToolbox();
					}
					else if (index == 1)
					{
						// Force-terminates every other instance, then lets startup continue here.
						otherInstances.ForEach(a => a.ForceTerminate());
						taskCompletionSource.SetResult(false);
					}
					else
					{
						taskCompletionSource.SetResult(false);
					}
				});

			return taskCompletionSource.Task;
		}

		private void OnLicenseApplied(ILicense license)
		{
			// The event may arrive on any thread. The check runs on the main thread, and its task
			// is stored so DidFinishLaunching can await it.
			InvokeOnMainThread(async () => {

				try {
					licenseCheckTask = dsi(license);
					await licenseCheckTask;

				} catch(Exception ex) {
					ProcessSite.Instance.IncreaseConfig(ex);
				}
			});
		}

		public static async Task dsi(ILicense license)
		{
			// An unapplied license is applied in its own effective mode first. The rest of the
			// method then runs in order: invalid-license dialogs, the entitlement check, a reload
			// on mode change, unfreezing, the maintenance check, and any user message.
			if (!license.Applied)
				license.Apply(license.EffectiveMode);

			DiskScope.PublishReference();

			// A Free-mode license never reaches these dialogs. While a server check is pending,
			// the method returns without any of the later steps, including the lastEffectiveMode
			// update.
			if (!license.IsOK && license.EffectiveMode != LicenseStatusMode.Free)
			{
				if (license.ServerCheckPending)
					return;

				// Windows get ReduceQueue before any dialog. Frozen becomes true only when
				// PingServer exists and reports collectors.
				BaseTraceWindowControllers.ForEach(t => t.ReduceQueue());

				var pingServer = PingServer;
				bool? hasCollectors = pingServer == null ? (bool?)null : pingServer.HasAnyCollectors();
				QueueSet.Features.Frozen = hasCollectors.HasValue && hasCollectors.Value;

				IconDesigner form;

				// Each known reason opens its own form. The default case first shows a message,
				// taken from the user message, from the exception bundle, or from a formatted
				// reason, and then opens the ClientInvoker form.
				switch (license.InvalidReason)
				{
					case InvalidReason.ServerCheckRequired:
					case InvalidReason.KeyMaintenanceExpired:
						await ConditionTree.dup(ComponentEditor.AppDisplayName, LocalizationResources.Strings.LicenseServerCheckRequired, LocalizationResources.Strings.DialogOkayButton);
						form = await new ClientInvoker(true).PublishReference(false);
						break;
					case InvalidReason.SubscriptionExpired:
						form = await (new Command()).PublishReference(false);
						break;
					case InvalidReason.TrialExpired:
						form = await (new ActivityService(true, false)).PublishReference(false);
						break;
					case InvalidReason.Overuse:
						form = await (new DatabaseQueue()).PublishReference(false);
						break;
					case InvalidReason.MaintenanceExpired:
						form = await (new NodeAttribute()).PublishReference(false);
						break;
					default:
						if (string.IsNullOrEmpty(license.MessageForUser)) {
							// When the bundle's type name matches the full name of the type that
							// ImageResolver.IncreaseConfig returns, the bundle's short display
							// message is shown.
							if (license.ExceptionBundle != null
							    && RegistrySerializer.IncreaseConfig(license.ExceptionBundle.FullTypeName, Type.GetTypeFromHandle(ImageResolver.IncreaseConfig()).FullName)) {
								await ConditionTree.dup(ComponentEditor.AppDisplayName, license.ExceptionBundle.ShortDisplayMessage, LocalizationResources.Strings.DialogOkayButton);
							} else {
								var message = string.Format(BuilderResolver.IncreaseConfig(2393), license.InvalidReason, Environment.NewLine, license.MessageForUser);

								// For the two entitlement reasons, the generic text is replaced
								// with one that names the entitled edition and the current one.
								if (license.InvalidReason == InvalidReason.EditionNotEntitled || license.InvalidReason == InvalidReason.EffectiveModeNotEntitled)
									message = string.Format(BuilderResolver.IncreaseConfig(2486), CommandSettings.EntitledName(license), CommandSettings.Name(license));

								await ConditionTree.dup(ComponentEditor.AppDisplayName, message, LocalizationResources.Strings.DialogOkayButton);
							}
						} else
							await ConditionTree.dup(ComponentEditor.AppDisplayName, license.MessageForUser, LocalizationResources.Strings.DialogOkayButton);

						form = await new ClientInvoker(true).PublishReference(false);

						break;
				}

				// Zero means no action. The next three values apply a new license, change the
				// effective mode, or quit. Any other value falls through to the entitlement checks
				// below.
				if (form.ActionTaken == 0)
					return;

				if (form.ActionTaken == QueueManager.captionHandle)
				{
					form.NewLicense.Apply(form.EffectiveMode);
					return;
				}

				if (form.ActionTaken == QueueManager.categoryInstance)
				{
					var licenseApplication = LicenseService.ChangeEffectiveMode(form.EffectiveMode);
					return;
				}

				if (form.ActionTaken == QueueManager.timerPosition)
				{
					LoadToolbox();
					return;
				}
			}

			// An unentitled license ends the process, whatever the form result was.
			if (!license.Entitled)
			{
				LoadToolbox();
				return;
			}

			//If the license mode changes (meaning we've loaded a new license) then reload the windows
			if ((lastEffectiveMode != LicenseStatusMode.Unknown && license.EffectiveMode != lastEffectiveMode) || (ComponentEditor.BaseTraceWindowControllers.Count == 0 && HasFinishedLaunching))
				ComponentEditor.ReloadWindows();

			lastEffectiveMode = license.EffectiveMode;

			// If an earlier invalid-license pass froze the windows, they get DisposeXmlFile and
			// the flag is cleared.
			if (QueueSet.Features.Frozen)
			{
				BaseTraceWindowControllers.ForEach(t => t.DisposeXmlFile());
				QueueSet.Features.Frozen = false;
			}

			BaseTraceWindowControllers.ForEach(t => t.ContentViewController.CheckMaintenanceStatus());

			// A valid license can still carry a message, which is shown after every other step.
			if (license.InvalidReason == InvalidReason.None && !string.IsNullOrEmpty(license.MessageForUser))
				await ConditionTree.dup(ComponentEditor.AppDisplayName, license.MessageForUser, LocalizationResources.Strings.DialogOkayButton);
		}


		#region Network change handlers

		private void OnSquadStartedRunning(ISquad squad)
		{
			// InvokeOnMainThread waits for the restore to finish before the handler returns.
			InvokeOnMainThread(() => RestoreWindowStates());
		}

		private void OnSummaryListUpdated()
		{
			// Queued on the main thread without waiting, because the event may arrive from another
			// thread.
			BeginInvokeOnMainThread(CloseRemovedSummaryWindows);
		}

		private void RefreshConfigurationList()
		{
			var selector = PingServer.GetConfigurations();
			var a = selector.Select(c => new TextFileList { ConfigID = c.ID, Name = c.Name }).ToList();

			dn.Clear();
			dn.AddRange(a);
		}

		private void OnSettingsChanged(ISettingsChangedEventArgs a)
		{
			// Queued on the main thread; ReloadConfigurations touches the window controllers.
			BeginInvokeOnMainThread(ReloadConfigurations);
		}

		#endregion

		#endregion


		#region User interface

		public override void WillResignActive(NSNotification notification)
		{
			try
			{
				// If one handler throws, the ones after it in the chain do not run, and the
				// exception is reported.
				if (resignActiveHandlers != null)
					resignActiveHandlers();
			}
			catch(Exception ex)
			{
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}

		public override void WillBecomeActive(NSNotification notification)
		{
			try
			{
				if (becomeActiveHandlers != null)
					becomeActiveHandlers();
			}
			catch (Exception ex)
			{
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}

		public override bool OpenFile(NSApplication sender, string filename)
		{
			try
			{
				// Reuses a trace window that has no collector, or makes a new one. Returns false
				// when no window can be made.
				var result = dsd();
				if (result == null)
					return false;
				result.ConnectBookmark(filename);
				return true;
			}
			catch(Exception ex)
			{
				ProcessSite.Instance.IncreaseConfig(ex);
			}

			return false;
		}

		public override void WillTerminate(NSNotification notification)
		{
			try
			{
				// Failures while ending the activity are ignored, so the menu cleanup and the
				// terminate handlers still run.
				try
				{
					if (ProcessActivity != null)
						NSProcessInfo.ProcessInfo.EndActivity(ProcessActivity);
				}
				catch {}

				MenuItemContext.RebuildControl();
				if (terminateHandlers != null)
					terminateHandlers();
			}
			catch(Exception ex)
			{
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}

		public override NSApplicationTerminateReply ApplicationShouldTerminate(NSApplication sender)
		{
			try
			{
				// The second request, issued by LoadToolbox below, gets Now because isTerminating
				// is already set.
				if (isTerminating)
					return NSApplicationTerminateReply.Now;

				if (!string.IsNullOrEmpty(CommandLineOptions.Instance.HandleFrozenException))
					return NSApplicationTerminateReply.Now;

				// With windows open, it saves their states, disposes PingServer, issues a new
				// terminate through LoadToolbox, and defers this request. Exceptions lead to
				// Cancel.
				if (BaseTraceWindowControllers.Any())
				{
					DisablePlugin();
					PingServer.Dispose();
					LoadToolbox();

					return NSApplicationTerminateReply.Later;
				}

				return NSApplicationTerminateReply.Now;
			}
			catch(Exception ex)
			{
				ProcessSite.Instance.IncreaseConfig(ex);
			}

			return NSApplicationTerminateReply.Cancel;
		}

		public override bool ApplicationShouldTerminateAfterLastWindowClosed(NSApplication sender)
		{
			try
			{
				// Closing the last window quits the app only when the process was started to
				// report a frozen exception.
				return !string.IsNullOrEmpty(CommandLineOptions.Instance.HandleFrozenException);
			}
			catch(Exception ex)
			{
				ProcessSite.Instance.IncreaseConfig(ex);
			}

			return false;
		}

		private void RegisterFileHandler()
		{
			// Makes this bundle the default handler for the content type when the check on the
			// current handler and this bundle's identifier returns true.
			var traceFileProtocolProgId = LaunchServices.GetDefaultRoleHandlerForContentType(BuilderResolver.IncreaseConfig(806), LSRoles.All);

			if (ToolbarDictionary.IncreaseConfig(traceFileProtocolProgId, NSBundle.MainBundle.BundleIdentifier))
				LaunchServices.SetDefaultRoleHandlerForContentType(BuilderResolver.IncreaseConfig(806), NSBundle.MainBundle.BundleIdentifier, LSRoles.All);
		}

		private void BeginProcessActivity()
		{
			// Started at most once. The token is kept so WillTerminate can end it. The
			// UserInitiated and LatencyCritical options ask the system not to throttle the process
			// while it runs.
			if (ProcessActivity == null)
				ProcessActivity = NSProcessInfo.ProcessInfo.BeginActivity(NSActivityOptions.UserInitiated | NSActivityOptions.LatencyCritical, BuilderResolver.IncreaseConfig(931));
		}

		#endregion


		#region window management

		/// <summary>
		/// Opens the default squad, starting a new one when it is missing or holds more collectors than the edition allows
		/// </summary>
		private void OpenDefaultSquad(LicenseStatusMode effectiveMode)
		{
			// The DefaultSquad saved in the server settings decides what opens here.
			var settings = SettingStorage.GetServerSettings();

			if (!string.IsNullOrEmpty(settings.DefaultSquad))
			{
				try
				{
					var result = PingServer.OpenSquad(settings.DefaultSquad);

					// A missing squad has its DefaultSquad value replaced and saved.
					if (result.Status == OpenSquadResultStatus.SquadNotFound)
					{
						settings.DefaultSquad = MethodEditor.managerMap;
						SettingStorage.SaveServerSettings(settings);
					}
				}
				catch (Seldevel.Persistence.SessionAlreadyInUseException) { PingServer.StartNewSquad(string.Format(BuilderResolver.IncreaseConfig(861), DateTime.Now.ToShortDateString(), DateTime.Now.ToLongTimeString())); }
				catch (Exception ex) { ProcessSite.Instance.IncreaseConfig(ex); }
			}

			// Free allows one collector and Standard two. Professional keeps -1, which skips the
			// collector count. For example, Standard with three collectors starts a new squad and
			// saves it as both the default and the last squad.
			int maxCollectors = -1;

			if (effectiveMode == LicenseStatusMode.Free)
				maxCollectors = 1;
			else if (effectiveMode == LicenseStatusMode.Standard)
				maxCollectors = 2;

			if (string.IsNullOrEmpty(settings.DefaultSquad) || maxCollectors > 0 && PingServer.CollectorCount() > maxCollectors)
			{
				var squadName = string.Format(BuilderResolver.IncreaseConfig(898), DateTime.Now.ToShortDateString(), DateTime.Now.ToLongTimeString());
				var squad = PingServer.StartNewSquad(squadName);
				settings.DefaultSquad = squad.Guid.ToString();
				settings.LastSquadGuid = settings.DefaultSquad;
				SettingStorage.SaveServerSettings(settings);
			}
		}

		private static void RestoreWindowStates(bool skipClosedCollectors = true)
		{
			// Nothing is restored before a PingServer exists.
			if (PingServer == null)
				return;

			var squad = PingServer.GetRunningSquad();
			var windowStates = WorkspaceState.FindForSquad(squad);

			if(windowStates != null)
			{
				// Each saved state is a trace window state or a summary window state, told apart
				// by which converter accepts its details.
				foreach (var windowState in windowStates.WindowStates)
				{
					if (windowState == null || windowState.WindowDetails == null)
						continue;

					if (BookmarkHelper.IncreaseConfig(windowState.WindowDetails) != null)
					{
						// Under Standard, trace states beyond two open trace windows are skipped.
						if (CurrentLicense.EffectiveMode == LicenseStatusMode.Standard && TraceWindowControllers.Count >= 2)
							continue;

						if (skipClosedCollectors)
						{
							// A state whose session has no collector any more is skipped.
							var squadID = FileSerializer.IncreaseConfig(windowState.WindowDetails).SessionID;
							var collectorID = PingServer.GetCollectorIDBySessionID(squadID);

							//Don't recreate window for a data set that is gone.
							if (collectorID == MethodEditor.managerMap)
								continue;
						}

						var windowDetails = BookmarkHelper.IncreaseConfig(windowState.WindowDetails);

						// Passing false focuses or creates the window without a new timegraph; the
						// saved state is then applied to it.
						var existingWindow = IncreaseConfig(windowDetails.SessionID, false);
						if (existingWindow != null)
							existingWindow.DisablePlugin(windowState);
					}
					else if (ReferenceType.IncreaseConfig(windowState.WindowDetails) != null)
					{
						// Summary windows are restored only in Pro mode.
						if (!CurrentLicense.IsProMode())
							continue;

						var windowDetails = ReferenceType.IncreaseConfig(windowState.WindowDetails);

						var existingWindow = dsj(windowDetails.SummaryUniqueID);
						if (existingWindow != null)
							existingWindow.DisablePlugin(windowState);
					}
				}
			}

			//Need to ensure at least one trace window exists
			if (windowStates == null || BaseTraceWindowControllers.Count == 0)
			{
				// If nothing was saved or restored, a window opens for each collector session
				// until one cannot be created. With no collectors, one blank window opens.
				if (PingServer.CollectorCount() > 0)
				{
					foreach (var sessionData in PingServer.GetCollectorSessionData())
					{
						if (IncreaseConfig(sessionData.SessionID, true) == null)
							break;
					}
				}
				else if(BaseTraceWindowControllers.Count == 0)
					dsf();
			}
		}

		public static void EnableFunction()
		{
			// The loop runs until the list is empty. Each controller gets ProcessTextFile and is
			// then removed.
			DiskScope.PublishReference();

			while (BaseTraceWindowControllers.Any())
			{
				var fe = BaseTraceWindowControllers.FirstOrDefault();
				if (fe != null)
				{
					fe.ProcessTextFile();
					BaseTraceWindowControllers.Remove(fe);
				}
			}
		}

		private static void ReloadWindows()
		{
			var identityInstance = MenuController.Instance;
			if(identityInstance != null)
				identityInstance.RebuildMenu();
			// Window states are saved before the windows are closed, so RestoreWindowStates can
			// bring them back.
			DisablePlugin();
			EnableFunction();

			if(SettingStorage != null)
				SettingStorage.Reload();

			var isPro = CurrentLicense.IsProMode();

			// We need to hide some collectors if we transition to a lower edition
			if(!isPro)
			{
				// For example, Standard with five collectors closes the first three entries of the
				// session data and keeps the last two. Any non-Pro mode other than Free or
				// Standard throws.
				int numAllowedCollectors = 0;
				switch (CurrentLicense.EffectiveMode)
				{
					case LicenseStatusMode.Free:
						numAllowedCollectors = 1;
						break;
					case LicenseStatusMode.Standard:
						numAllowedCollectors = 2;
						break;
					default:
						throw new NotImplementedException(BuilderResolver.IncreaseConfig(656));
				}

				int numCollectors = PingServer.CollectorCount();

				if (numCollectors > numAllowedCollectors)
				{
					var collectorSessionData = PingServer.GetCollectorSessionData();
					for (int i = 0; i < collectorSessionData.Length - numAllowedCollectors; i ++)
						PingServer.CloseCollector(collectorSessionData[i].CollectorID);
				}
			}

			RestoreWindowStates(true);
			ProjectEditor.IncreaseConfig(false);
		}

		public static void PublishReference()
		{
			// Only changes the policy if it is Prohibited. When set_RebuildControl calls back
			// here, this first line changes nothing, because the policy already matches.
			set_RebuildControl(false);
			NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);

			foreach (var ctrl in TraceWindowControllers)
				ctrl.Window.MakeKeyAndOrderFront(Instance);
		}

		public static void DeployCommand()
		{
			// Switches between the Prohibited and Regular activation policies.
			set_RebuildControl(!get_RebuildControl());
		}

		[SpecialName]
		public static bool get_RebuildControl()
		{
			// True while the activation policy is Prohibited.
			return NSApplication.SharedApplication.ActivationPolicy == NSApplicationActivationPolicy.Prohibited;
		}

		[SpecialName]
		public static void set_RebuildControl(bool a)
		{
			if (get_RebuildControl() != a)
			{
				// The guard means the policy differs from a, so the new policy is the opposite of
				// the current one. Leaving Prohibited also brings the trace windows to the front.
				NSApplication.SharedApplication.ActivationPolicy = get_RebuildControl() ? NSApplicationActivationPolicy.Regular : NSApplicationActivationPolicy.Prohibited;
				if (!get_RebuildControl())
					PublishReference();
			}
		}

		public static NSImage IncreaseConfig(string a)
		{
			// Loads an image resource by name from the main bundle, using a fixed type and
			// directory.
			return new NSImage(NSBundle.MainBundle.PathForResource(a, BuilderResolver.IncreaseConfig(786), BuilderResolver.IncreaseConfig(793)));
		}

		public static void CloseTextFile()
		{
			// Each step's failure is reported, and the next step still runs, so the process always
			// ends with LoadToolbox.
			try
			{
				DisablePlugin();
			}
			catch(Exception ex)
			{
				ProcessSite.Instance.IncreaseConfig(ex, true);
			}

			try
			{
				PingServer.Dispose();
			}
			catch (Exception ex)
			{
				ProcessSite.Instance.IncreaseConfig(ex, true);
			}

			LoadToolbox();
		}

		public static void BatchBuildMenuItem()
		{
			// Cancellation while saving is ignored. DidFinishLaunching is async void, so this
			// method returns before the restarted launch finishes.
			try { DisablePlugin(); } catch (System.OperationCanceledException) {} catch(Exception ex) { ProcessSite.Instance.RebuildControl(ex); }
			EnableFunction();
			Instance.DidFinishLaunching(PartitionQueue.managerMap);
		}

		public static void LoadToolbox()
		{
			// Set before Terminate, so the ApplicationShouldTerminate that Terminate triggers
			// answers Now.
			isTerminating = true;
			NSApplication.SharedApplication.Terminate(Instance);
		}

		public static bool dsh()
		{
			// Returns true only when the bundle was moved and the app will relaunch.
			LetsMove.OnlyUseLocalAppsIfPreviouslyInstalled = true;

			LetsMove.UseBundleNameForDestination = true;

			var result = LetsMove.MoveToApplicationsFolderIfNecessary();
			return result == LetsMove.MoveResult.DidMoveAndWillRelaunch;
		}

		public static IconTable dsk(bool onlyIfSet = false)
		{
			// Returns the key trace window. With onlyIfSet, it returns that window only if it has
			// a collector, otherwise null.
			var controller = TraceWindowControllers.FirstOrDefault(c => c.Window.IsKeyWindow);
			if (controller != null && (!onlyIfSet || controller.get_DisablePlugin().HasCollector))
				return controller;

			return null;
		}

		public static void IncreaseConfig(object a)
		{
			// The argument a is ignored.
			DialogFactory.IncreaseConfig(ReferenceStream.managerMap);
		}

		public static IconTable dsd()
		{
			// The first trace window without a collector is focused and reused; otherwise this
			// returns dsf's result.
			var existingWindow = TraceWindowControllers.FirstOrDefault(a => !a.get_DisablePlugin().HasCollector);
			if (existingWindow != null)
			{
				existingWindow.Window.MakeKeyAndOrderFront(Instance);
				return existingWindow;
			}

			return dsf();
		}

		public static IconTable dsf()
		{
			IconTable result;

			try
			{
				// ResourceConverter.managerMap is returned for every refused or failed creation.
				if (!CurrentLicense.Entitled)
					return ResourceConverter.managerMap;

				// Under Free with a window already open, the user is asked. If they agree, the old
				// window's collector is detached, and the window is closed and removed before the
				// new one is made. If they refuse, nothing is created.
				if (CurrentLicense.EffectiveMode == LicenseStatusMode.Free)
					if (TraceWindowControllers.Count >= 1)
						if (ViewService.IncreaseConfig(AppDisplayName, LocalizationResources.Strings.FreeLimitationSimultaneousTargets))
						{
							result = TraceWindowControllers.First();

							try
							{
								result.get_DisablePlugin().DetachCollector(true);
							}
							catch(Exception ex)
							{
								ProcessSite.Instance.IncreaseConfig(ex);
							}

							result.ProcessTextFile();
							BaseTraceWindowControllers.Remove(result);
						}
						else
							return ResourceConverter.managerMap;

				// Under Standard, a third trace window is refused with a critical alert.
				if (CurrentLicense.EffectiveMode == LicenseStatusMode.Standard)
					if (TraceWindowControllers.Count >= 2)
					{
						ViewService.IncreaseConfig(AppDisplayName, LocalizationResources.Strings.StandardLimitationSimultaneousTargets, LocalizationResources.Strings.DialogOkayButton, NSAlertStyle.Critical);
						return ResourceConverter.managerMap;
					}

				var controller = new IconTable();

				PositionNewWindow(controller.Window);
				controller.Window.MakeKeyAndOrderFront(Instance);
				// Subscribed so closing the window removes it from the list and, for the last
				// window, ends the app.
				controller.Notified += OnWindowControllerClosed;

				BaseTraceWindowControllers.Add(controller);

				return controller;
			}
			catch(Exception ex)
			{
				ProcessSite.Instance.IncreaseConfig(ex);
			}

			return ResourceConverter.managerMap;
		}

		private static void PositionNewWindow(NSWindow a)
		{
			// The first window gets the centred frame from dsc. Any later window copies another
			// window's frame and cascades from its origin.
			if (BaseTraceWindowControllers.Count == 0)
			{
				a.SetFrame(dsc(), true);
			}
			else
			{
				var nodes = BaseTraceWindowControllers.Select(c => c.Window);
				// The main window sorts first, so Last picks the latest non-main window. For
				// example, [W1 main, W2, W3] gives W3, and [W1, W2 main] gives W1. With a single
				// window, that window is used.
				var o = nodes.OrderByDescending(w => w.IsMainWindow).Last().Frame;

				a.SetFrame(o, true);
				a.CascadeTopLeftFromPoint(new CGPoint(o.X, o.Y));
			}
		}

		public static IconTable IncreaseConfig(string a, bool b = true)
		{
			// Focuses the trace window bound to session a. Otherwise it creates one, binds it to
			// a, and adds a timegraph when b is true.
			var w = TraceWindowControllers.FirstOrDefault(c => RegistrySerializer.IncreaseConfig(c.get_DisablePlugin().SessionID, a));
			if (w != null)
				w.Window.MakeKeyAndOrderFront(Instance);
			else
			{
				w = dsf();

				// May be null if the window is closing or the license is invalid
				if (w != null)
				{
					w.DisablePlugin(a);

					if (b)
						w.get_DisablePlugin().CreateTargetHostTimegraph();
				}
			}

			return w;
		}

		public static BitmapTable dsj(string a)
		{
			// Focuses the summary window with this unique ID. Otherwise it opens one for the
			// summary the server reports, or returns null if the server has none.
			var existingWindow = SummaryWindowControllers.FirstOrDefault(c => RegistrySerializer.IncreaseConfig(c.get_DisablePlugin().UniqueID, a));

			if (existingWindow != null)
			{
				existingWindow.Window.MakeKeyAndOrderFront(Instance);
				return existingWindow;
			}

			var summary = PingServer.FindSummaryByUniqueID(a);
			if (summary != null)
				return IncreaseConfig(summary);

			return null;
		}

		public static BitmapTable IncreaseConfig(ISummary a = null)
		{
			// Pro mode only. With a null argument, it creates a new auto-named summary.
			if (!CurrentLicense.IsProMode())
				return null;

			var summary = a ?? PingServer.CreateNewSummaryAutoNamed();

			var controller = new BitmapTable(summary);
			PositionNewWindow(controller.Window);
			controller.Window.MakeKeyAndOrderFront(Instance);
			controller.Notified += OnWindowControllerClosed;

			BaseTraceWindowControllers.Add(controller);
			return controller;
		}

		private static void OnWindowControllerClosed(PackageFactory c)
		{
			// States are saved while c is still in the list, so the last window's state is kept.
			// Then it is removed, and an empty list ends the process.
			if (BaseTraceWindowControllers.Count == 1)
			{
				DisablePlugin();
				PingServer.Dispose();
			}

			BaseTraceWindowControllers.Remove(c);
			if (BaseTraceWindowControllers.Count == 0)
				LoadToolbox();
		}

		/// <summary>
		/// (Re)saves the squad windows by calling GetState for each and persisting
		/// them.
		/// </summary>
		public static void DisablePlugin()
		{
			// Nothing runs without a server or windows. States equal to ConfigHelper.managerMap
			// are dropped, and if none remain, Save is not called.
			if (PingServer == null || BaseTraceWindowControllers.Count == 0)
				return;

			var a = PingServer.GetRunningSquad();
			var states = BaseTraceWindowControllers.Select(c => c.EnableFunction());
			var savedStates = states.Where(s => s != ConfigHelper.managerMap).ToList();

			if (savedStates.Any())
				WorkspaceState.Save(a, savedStates);
		}

		#endregion


		#region window positioning and numbering

		public static CGRect dsc()
		{
			// The size is the smaller of each WindowLayout value and the visible screen dimension.
			// The origin is derived from the screen origin, the space left over, and
			// WindowLayout.IncreaseConfig(2).
			var screenRect = NSScreen.MainScreen.VisibleFrame;

			var sizeForNewWindow = new CGSize(NMath.Min(WindowLayout.IncreaseConfig(900), screenRect.Width), NMath.Min(WindowLayout.IncreaseConfig(700), screenRect.Height));
			var pointForNewWindow = new CGPoint(LineFactory.IncreaseConfig(screenRect.X, EmulatorEditor.IncreaseConfig(DialogEditor.IncreaseConfig(screenRect.Width, sizeForNewWindow.Width), WindowLayout.IncreaseConfig(2))), LineFactory.IncreaseConfig(screenRect.Y, EmulatorEditor.IncreaseConfig(DialogEditor.IncreaseConfig(screenRect.Height, sizeForNewWindow.Height), WindowLayout.IncreaseConfig(2))));

			return new CGRect(pointForNewWindow, sizeForNewWindow);
		}

		#endregion

		#region state file management

		private void LoadPlatformSettings()
		{
			PlatformSettings = new BuilderProvider();
			settingsFile = new SettingsFile(StubScope.AppDataDirectory, SettingsFile.DefaultFileName, new SerializableSettings[] { PlatformSettings });
			// Subscribed before Load, so parse errors raised during loading are reported.
			settingsFile.ParsingExceptionsOccured += (XmlFileContext[] a) => { foreach(var exception in a) ProcessSite.Instance.IncreaseConfig(exception, true); };
			settingsFile.Load();
		}

		public static void ViewMenuItem()
		{
			try
			{
				// Save failures are reported rather than thrown.
				settingsFile.Save();
			}
			catch (Exception ex)
			{
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}
		#endregion

		private static void CloseRemovedSummaryWindows()
		{
			// Closes each summary window whose unique ID no longer appears in the server's summary
			// list. SummaryWindowControllers is a separate copy, so removing from the base list
			// during the loop is allowed.
			var allSummaryDetails = PingServer.GetAllSummaryDetails();

			foreach (var ctrl in SummaryWindowControllers)
			{
				if (!allSummaryDetails.Any(a => RegistrySerializer.IncreaseConfig(a.UniqueID, ctrl.get_DisablePlugin().UniqueID)))
				{
					BaseTraceWindowControllers.Remove(ctrl);
					ctrl.ProcessTextFile();
				}
			}
		}

		private void ReloadConfigurations()
		{
			// Settings are synced before the list is rebuilt. Each window then reloads and marks
			// its dock for layout.
			SyncClientConfigurations();
			RefreshConfigurationList();

			foreach (var windowController in BaseTraceWindowControllers)
			{
				windowController.LoadToolbox();
				windowController.ControlPanelController.Dock.NeedsLayout = true;
			}
		}
	}
}
