/*
 * Builds and wires the client's services in one async startup pass: session storage, licensing,
 * settings, the ping server, alerts and the screen service, then the web server when the license
 * allows. The order is fixed because each object is built from earlier ones: LicenseService from
 * LicenseLoader, SettingStorage from the current license mode, PingServer from SettingStorage,
 * AlertSystem from storage, PingServer and LicenseService, and the screen addins from all of
 * these. License events flow back through ApplyLicense and OnLicenseApplied. Alert condition and
 * action types are registered by loading a JSON package for each path through ScreenService.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Foundation;
using Newtonsoft.Json.Linq;
using Remoting;
using ScreenService;
using Seldevel.Alerts;
using Seldevel.Alerts.Actions;
using Seldevel.Alerts.Conditions;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.PacketGenerator;
using Seldevel.Settings;
using WebInterface;

namespace IxdaRex
{
	public sealed partial class ClientStack
	{
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private TemplateTable pingServer;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private SettingStorage settingStorage;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private ImageInfo sessionStorageManager;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private SelectionProvider licenseLoader;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private ProjectEditor licenseUtil;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private VectorEditor licenseService;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private AlertSystem alertSystem;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private ScreenServer screenService;

		/// <summary>
		/// In this file each of these properties is assigned once, inside
		/// IncreaseConfig(IServerTransport); handlers wired before the matching property is set,
		/// such as OnLicenseApplied, must tolerate null.
		/// </summary>
		public TemplateTable PingServer
		{
			get { return pingServer; }
			private set { pingServer = value; }
		}

		public SettingStorage SettingStorage
		{
			get { return settingStorage; }
			private set { settingStorage = value; }
		}

		public ImageInfo SessionStorageManager
		{
			get { return sessionStorageManager; }
			private set { sessionStorageManager = value; }
		}

		public SelectionProvider LicenseLoader
		{
			get { return licenseLoader; }
			private set { licenseLoader = value; }
		}

		public ProjectEditor LicenseUtil
		{
			get { return licenseUtil; }
			private set { licenseUtil = value; }
		}

		public VectorEditor LicenseService
		{
			get { return licenseService; }
			private set { licenseService = value; }
		}

		public AlertSystem AlertSystem
		{
			get { return alertSystem; }
			private set { alertSystem = value; }
		}

		public ScreenServer ScreenService
		{
			get { return screenService; }
			private set { screenService = value; }
		}

		/// <summary>
		/// transport may be null and is handed unchanged to VectorEditor, TemplateTable,
		/// AlertSystem and ScreenServer; the only await is the pending power-up URL.
		/// </summary>
		public async Task IncreaseConfig(IServerTransport transport = null)
		{
			var storagePath = Path.Combine(StubScope.AppDataDirectory, BuilderResolver.IncreaseConfig(23252));
			// flag records that the storage file was just created and is passed on to
			// DisposeToolbox; 511 is octal 0777, read, write and execute for everyone.
			bool flag = !File.Exists(storagePath);
			if (flag)
			{
				NSFileManager.DefaultManager.CreateFile(storagePath, NSData.FromArray(new byte[0]), new NSFileAttributes
				{
					PosixPermissions = 511
				});
			}

			SessionStorageManager = ImageInfo.DisposeToolbox(storagePath, flag);
			SessionStorageManager.IncreaseConfig += ReportStorageError;
			LicenseLoader = new SelectionProvider(GetCurrentLicense);
			LicenseUtil = new ProjectEditor();
			LicenseService = new VectorEditor(LicenseLoader, transport);
			LicenseService.ErrorOccurred += ReportLicenseError;
			LicenseService.LicenseRegistered += new ReferenceConverter(ApplyLicense);
			LicenseService.LicenseApplied += new MemoryLoader(OnLicenseApplied);
			ILicense license;
			// A pending power-up URL takes the place of validating the stored license, and it is
			// cleared so it is not handled twice. The handler for later URLs is attached only
			// afterwards.
			if (DeviceSerializer.PendingPowerupUrl != null)
			{
				license = await LicenseService.HandlePowerUpUrl(DeviceSerializer.PendingPowerupUrl);
				DeviceSerializer.PendingPowerupUrl = null;
			}
			else
			{
				license = LicenseService.ValidateLicense();
			}

			DeviceSerializer.UrlRequested += OnPowerUpUrl;
			license.Apply(license.EffectiveMode);
			// The settings store is built from the mode LicenseService reports after the license
			// has been applied.
			SettingStorage = new SettingStorage(LicenseService.GetCurrent().EffectiveMode, SolutionHelper.dux);
			// Existing configurations are migrated before the creation handler is attached. Both
			// set the same PingTypeID, so old and new configurations end with that ID.
			MigrateServerSettings(SettingStorage.GetServerSettings());
			SettingStorage.GetLastEffectiveMode = GetLastEffectiveMode;
			SettingStorage.ServerConfigurationCreated += delegate(ServerConfiguration configuration)
			{
				configuration.Engine.PingTypeID = BuilderResolver.IncreaseConfig(22513);
			};
			// The callback sets the priority of whichever thread invokes it to 1.0, the top of
			// NSThread's 0.0 to 1.0 range.
			PingServer = new TemplateTable(transport, SettingStorage, delegate
			{
				NSThread.Priority = 1.0;
			});
			PingServer.dai = SettingStorage;
			PingServer.EnableFunction((PartitionType)SessionStorageManager);
			PingServer.add_EnableFunction(new TemplateDesigner(ReportPingServerError));
			PingServer.add_EnableFunction(new ComponentToken(OnNextTraceStarted));
			PingServer.EffectiveMode = GetEffectiveMode;
			PingServer.IncremementAdHocLoadCycles(5);
			AlertSystem = new AlertSystem(SessionStorageManager.AlertConfigStorage, PingServer, LicenseService, transport);
			ScreenService = new ScreenServer(new NetworkInvoker(), transport);
			ScreenService.ScriptAddins.Add(BuilderResolver.IncreaseConfig(23283), AlertSystem);
			ScreenService.ScriptAddins.Add(BuilderResolver.IncreaseConfig(23306), AlertSystem);
			ScreenService.ScriptAddins.Add(BuilderResolver.IncreaseConfig(23319), PingServer);
			ScreenService.ScriptAddins.Add(BuilderResolver.IncreaseConfig(7641), license);
			// Both registrations use PingServer, SettingStorage, AlertSystem and ScreenService, so
			// they must stay after all of these are built.
			RegisterPacketGenerators(license.EffectiveMode);
			RegisterAlertTypes(license.EffectiveMode);
			// The resource root is set before StartWebServer can run.
			WebServer.RootWebResourcesPath = Path.Combine(NSBundle.MainBundle.ResourcePath, BuilderResolver.IncreaseConfig(100792));
			// The web server needs Professional mode, and StartWebServer checks it again.
			if (license.IsProMode())
			{
				StartWebServer();
			}
		}

		/// <summary>
		/// The web server is set up in Professional mode and started when its settings enable it;
		/// from then on a change of its enabled flag or port restarts it.
		/// </summary>
		private void StartWebServer()
		{
			if (LicenseService.GetCurrent().EffectiveMode == LicenseStatusMode.Professional)
			{
				WebServer.OnThreadException = ReportPingServerError;
				WebServer.OnPageException = exception => ProcessSite.Instance.RebuildControl(exception);
				WebServer.SettingStorage = SettingStorage;
				WebServer.Settings = SettingStorage.GetServerSettings().WebServerSettings;
				WebServer.CreateNGraphicsCanvas = CreateImageCanvas;
				WebServer.Connection = Seldevel.Controller.ServerConnection.Create(null, PingServer, LicenseService, AlertSystem, ScreenService).Result;
				GetExportPlatformInfo(out WebServer.PP2MachineInfo, out WebServer.PP2Platform, out WebServer.PP2os, out WebServer.PP2build);
				if (WebServer.Settings.ServerEnabled)
				{
					WebServer.Start();
				}
				// Subscribed even when ServerEnabled is false, so turning it on later in the
				// settings can start the server.
				PingServer.SettingsChangedEvent += OnWebServerSettingsChanged;
			}
		}

		/// <summary>
		/// Changes to other settings are only assigned to WebServer.Settings. If
		/// ShouldServerBeEnabled or _LastPort differs from the new settings, the server is stopped
		/// and then started only when the new ServerEnabled differs from IsRunning(). For example,
		/// moving the port from 8080 to 8081 with the server enabled stops and restarts it.
		/// Switching ServerEnabled off stops it, and it stays stopped while IsRunning() returns
		/// false.
		/// </summary>
		private void OnWebServerSettingsChanged(ISettingsChangedEventArgs args)
		{
			NodeStream settings = SettingStorage.GetServerSettings().WebServerSettings;
			bool changed = WebServer.ShouldServerBeEnabled != settings.ServerEnabled || WebServer._LastPort != settings.Port;
			if (changed)
			{
				WebServer.Stop();
			}
			WebServer.Settings = settings;
			if (changed && WebServer.Settings.ServerEnabled != WebServer.IsRunning())
			{
				WebServer.Start();
			}
		}

		/// <summary>
		/// The three reporters all route to ProcessSite.Instance.IncreaseConfig; separate named
		/// methods let each source be subscribed on its own.
		/// </summary>
		private static void ReportStorageError(Exception exception)
		{
			ProcessSite.Instance.IncreaseConfig(exception);
		}

		private static void ReportLicenseError(Exception exception)
		{
			ProcessSite.Instance.IncreaseConfig(exception);
		}

		private static void ReportPingServerError(Exception exception)
		{
			ProcessSite.Instance.IncreaseConfig(exception);
		}

		/// <summary>
		/// Null Configurations count as empty and null engines are skipped. Each engine for which
		/// ToolbarDictionary.IncreaseConfig returns true gets the same PingTypeID that new
		/// configurations receive. Settings are saved once, and only if at least one engine was
		/// rewritten.
		/// </summary>
		private void MigrateServerSettings(ServerSettings settings)
		{
			bool flag = false;
			var configurations = settings.Configurations ?? new List<ServerConfiguration>();
			foreach (ServerConfiguration item in configurations)
			{
				if (item.Engine != null && ToolbarDictionary.IncreaseConfig(item.Engine.PingTypeID, BuilderResolver.IncreaseConfig(22513)))
				{
					item.Engine.PingTypeID = BuilderResolver.IncreaseConfig(22513);
					flag = true;
				}
			}

			if (flag)
			{
				SettingStorage.SaveServerSettings(settings);
			}
		}

		private void RegisterPacketGenerators(LicenseStatusMode mode)
		{
			// Returns null when there are no settings. Otherwise it loads the stored meta for the
			// generator's ID and overwrites its Settings with the serialized settings.
			VectorInfo createSettingMeta = delegate(PacketGenInfo info, IPacketGeneratorSettings settings)
			{
				if (settings != null)
				{
					IMetaStuff metaStuff = SettingStorage.GetMetaStuff(info.ID);
					metaStuff.Settings = new MetaUI.MetaSettings(settings).Serialize(false);
					return metaStuff;
				}
				return null;
			};
			// Exactly one generator is registered, under the same ID that MigrateServerSettings
			// and the creation handler write into each engine.
			PacketGenInfo[] generators = new PacketGenInfo[1];
			generators[0] = new PacketGenInfo
			{
				ID = BuilderResolver.IncreaseConfig(22513),
				Name = BuilderResolver.IncreaseConfig(22560),
				CreateGenerator = CreatePacketGenerator,
				CreateSettings = CreatePacketGeneratorSettings,
				SettingMetaFactory = createSettingMeta
			};
			PingServer.EnableFunction(generators);
		}

		private void RegisterAlertTypes(LicenseStatusMode mode)
		{
			// Runs on each new LogToFile action and fills in a file in the app log directory only
			// when LogFile is null or empty.
			IncreaseConfig(BuilderResolver.IncreaseConfig(22569), delegate(LogToFile logToFile)
			{
				if (string.IsNullOrEmpty(logToFile.LogFile))
				{
					logToFile.LogFile = Path.Combine(StubScope.AppLogDirectory, string.Format(BuilderResolver.IncreaseConfig(23206), logToFile.DefaultLogFileName));
				}
			});
			IncreaseConfig(BuilderResolver.IncreaseConfig(22622), delegate(PlaySound playSound)
			{
				playSound.HandleSoundCallback = VectorContext.Install;
			});
			IncreaseConfig<WebRestCall>(BuilderResolver.IncreaseConfig(22675), null);
			// ModifySummary is offered only in Professional mode; the other actions are registered
			// in every mode.
			if (mode == LicenseStatusMode.Professional)
			{
				IncreaseConfig<ModifySummary>(BuilderResolver.IncreaseConfig(22732), null);
			}

			IncreaseConfig(BuilderResolver.IncreaseConfig(22793), delegate(SendEmail sendEmail)
			{
				sendEmail.CreatePlatformCanvas = CreateImageCanvas;
				sendEmail.PP2ExportPlatformInfo = GetExportPlatformInfo;
			});
			// Only conditions are cleared before they are added; actions are added without
			// clearing.
			AlertSystem.AlertConditions.Clear();
			IncreaseConfig<LatencyOverTimeCondition>(BuilderResolver.IncreaseConfig(22846));
			IncreaseConfig<LatencySampleCountCondition>(BuilderResolver.IncreaseConfig(22917));
		}

		/// <summary>
		/// One A is made only to read TypeID and TypeName. The Constructor makes a fresh A on each
		/// call and stamps it with the type ID. The JSON package is read from a resource named from
		/// path, and its three include names resolve under path. A missing key gives null from
		/// Value&lt;string&gt;, which CombineResourcePath turns into an empty string. Invalid JSON
		/// makes JObject.Parse throw.
		/// </summary>
		public void IncreaseConfig<A>(string path) where A : AlertCondition, new()
		{
			AlertConditionType alertConditionType = new AlertConditionType();
			A val = new A();
			alertConditionType.ID = val.TypeID;
			alertConditionType.Name = val.TypeName;
			alertConditionType.Constructor = delegate
			{
				A condition = new A();
				condition.ConditionType = alertConditionType.ID;
				return condition;
			};
			alertConditionType.Path = path;
			JObject jObject = JObject.Parse(ScreenService.GetStringResource(TextFileFactory.IncreaseConfig(BuilderResolver.IncreaseConfig(22972), path, BuilderResolver.IncreaseConfig(22987))));
			alertConditionType.Package = jObject;
			alertConditionType.EditorIncludeFilename = CombineResourcePath(path, jObject.Value<string>(BuilderResolver.IncreaseConfig(23014)));
			alertConditionType.MetaIncludeFilename = CombineResourcePath(path, jObject.Value<string>(BuilderResolver.IncreaseConfig(23037)));
			alertConditionType.ClientJSFilename = CombineResourcePath(path, jObject.Value<string>(BuilderResolver.IncreaseConfig(23054)));
			AlertSystem.AlertConditions.Add(alertConditionType.ID, alertConditionType);
		}

		/// <summary>
		/// The action counterpart of the overload above; configure, when given, runs on each new
		/// action before its stored settings are applied.
		/// </summary>
		public void IncreaseConfig<A>(string path, Action<A> configure) where A : AlertAction, new()
		{
			AlertActionType alertActionType = new AlertActionType();
			A val = new A();
			alertActionType.ID = val.TypeID;
			alertActionType.Name = val.TypeName;
			// configure is captured by the delegate, so each later construction runs it, not only
			// this registration.
			alertActionType.Constructor = delegate
			{
				A action = new A();
				action.ActionType = alertActionType.ID;
				configure?.Invoke(action);
				return action;
			};
			alertActionType.Path = path;
			JObject jObject = JObject.Parse(ScreenService.GetStringResource(TextFileFactory.IncreaseConfig(BuilderResolver.IncreaseConfig(22972), path, BuilderResolver.IncreaseConfig(22987))));
			alertActionType.Package = jObject;
			alertActionType.EditorIncludeFilename = CombineResourcePath(path, jObject.Value<string>(BuilderResolver.IncreaseConfig(23014)));
			alertActionType.MetaIncludeFilename = CombineResourcePath(path, jObject.Value<string>(BuilderResolver.IncreaseConfig(23037)));
			alertActionType.ClientJSFilename = CombineResourcePath(path, jObject.Value<string>(BuilderResolver.IncreaseConfig(23054)));
			AlertSystem.AlertActions.Add(alertActionType.ID, alertActionType);
		}

		private void OnNextTraceStarted(INextTraceStartedEventArgs args)
		{
		}

		private static IPacketGenerator CreatePacketGenerator(PacketGenInfo info)
		{
			return new DialogService();
		}

		private static IPacketGeneratorSettings CreatePacketGeneratorSettings(PacketGenInfo info)
		{
			return new EmulatorEventArgs();
		}

		private string CombineResourcePath(string path, string fileName)
		{
			// A missing name gives an empty string rather than a path that ends at the directory.
			if (string.IsNullOrEmpty(fileName))
			{
				return string.Empty;
			}
			return string.Format(BuilderResolver.IncreaseConfig(23177), path, fileName);
		}

		/// <summary>
		/// Collectors are paused only when the license is not entitled and its mode is not Free.
		/// PingServer can still be null here when this runs during startup before it is built.
		/// </summary>
		private void OnLicenseApplied(ILicense license)
		{
			if (!license.Entitled && license.EffectiveMode != LicenseStatusMode.Free)
			{
				if (PingServer != null)
				{
					PingServer.PauseAllRunningCollectors();
				}
			}
		}

		/// <summary>
		/// Feeds both the WebServer export fields and SendEmail's PP2ExportPlatformInfo; extra is
		/// always empty.
		/// </summary>
		private static void GetExportPlatformInfo(out string info, out PcitureResolver partition, out string label, out string extra)
		{
			info = ActionFactory.ProcessTextFile();
			partition = PcitureResolver.optionsInitialized;
			label = BuilderResolver.IncreaseConfig(23241);
			extra = string.Empty;
		}

		private static NGraphics.IImageCanvas CreateImageCanvas(NGraphics.Size size)
		{
			return new NGraphics.ApplePlatform().CreateImageCanvas(size, 1.0, true);
		}

		/// <summary>
		/// These lookups read LicenseService at each call, so they follow license changes but need
		/// LicenseService to be set; GetLastEffectiveMode and GetEffectiveMode return the same
		/// value.
		/// </summary>
		private ILicense GetCurrentLicense()
		{
			return LicenseService.GetCurrent();
		}

		/// <summary>
		/// On LicenseRegistered, only the license's ID and effective mode are passed back to
		/// LicenseService.
		/// </summary>
		private void ApplyLicense(ILicense license)
		{
			LicenseService.ApplyLicense(license.ID, license.EffectiveMode);
		}

		/// <summary>
		/// Handles URLs raised after startup; a URL already pending at startup is handled in
		/// IncreaseConfig instead.
		/// </summary>
		private void OnPowerUpUrl(Uri url)
		{
			VectorEditor licenseService = LicenseService;
			if (licenseService != null)
			{
				Task<ILicense> task = licenseService.HandlePowerUpUrl(url);
			}
		}

		private LicenseStatusMode GetLastEffectiveMode()
		{
			return LicenseService.GetCurrent().EffectiveMode;
		}

		private LicenseStatusMode GetEffectiveMode()
		{
			return LicenseService.GetCurrent().EffectiveMode;
		}
	}
}
