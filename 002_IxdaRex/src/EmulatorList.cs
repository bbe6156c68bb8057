/*
 * Starts the application's services in a fixed order and wires their events together.
 * ReplaceRegistry first builds the license service and resolves a license, either from a pending
 * powerup URL or by validation. The license's effective mode then decides which packet generators,
 * alert actions, collector limit and web server apply. Settings are loaded and repaired against
 * the registered generators before the session database is opened and the engine (PingServer) is
 * built on it; the alert system and screen service take the engine, so they come after it. Later
 * license and settings events return through the handlers below, most of which read the current
 * license from LicenseService.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using NGraphics;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Remoting;
using WebInterface;
using Seldevel.Alerts;
using Seldevel.Alerts.Actions;
using Seldevel.Alerts.Conditions;
using Seldevel.AppUI;
using Seldevel.AppUtils;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Localization;
using Seldevel.Model;
using Seldevel.NetworkInformation;
using Seldevel.PacketGenerator;
using Seldevel.Settings;
using Path = System.IO.Path;

namespace IxdaRex {
	public sealed partial class EmulatorList {
		public static string idHeader;

		/// <summary>
		/// Backing field of PingServer; it stays null until ReplaceRegistry reaches the engine
		/// step, which is why HandleLicenseApplied reaches it through a null-conditional call.
		/// </summary>
		private FunctionAttribute _ixdaRex;

		public FunctionAttribute PingServer {
			get { return this._ixdaRex; }
			private set { this._ixdaRex = value; }
		}

		private SettingStorage _settingStorage;

		public SettingStorage SettingStorage {
			get { return this._settingStorage; }
			private set { this._settingStorage = value; }
		}

		private ControlOptions _sessionStorageManager;

		public ControlOptions SessionStorageManager {
			get { return this._sessionStorageManager; }
			private set { this._sessionStorageManager = value; }
		}

		private StreamLoader _licenseLoader;

		public StreamLoader LicenseLoader {
			get { return this._licenseLoader; }
			private set { this._licenseLoader = value; }
		}

		private Form _licenseUtil;

		public Form LicenseUtil {
			get { return this._licenseUtil; }
			private set { this._licenseUtil = value; }
		}

		private ViewConverter _licenseService;

		public ViewConverter LicenseService {
			get { return this._licenseService; }
			private set { this._licenseService = value; }
		}

		private AlertSystem _alertSystem;

		public AlertSystem AlertSystem {
			get { return this._alertSystem; }
			private set { this._alertSystem = value; }
		}

		private ScreenService.ScreenServer _screenService;

		public ScreenService.ScreenServer ScreenService {
			get { return this._screenService; }
			private set { this._screenService = value; }
		}

		/// <summary>
		/// Filled by RegisterPacketGenerators; ValidatePingTypes and the engine setup both read it,
		/// so it must be built before either of them runs.
		/// </summary>
		private List<PacketGenInfo> _packetGenerators;

		/// <summary>
		/// Startup sequence; transport may be null and is handed unchanged to the license service,
		/// engine, alert system and screen service.
		/// </summary>
		public async Task ReplaceRegistry(IServerTransport transport = null) {
			this.LicenseLoader = new StreamLoader(this.GetCurrentLicense);
			this.LicenseUtil = new Form();

			this.LicenseService = new ViewConverter(this.LicenseLoader, transport);
			// Handlers are attached before the license is resolved below, so errors and
			// license-applied events raised during that resolution already reach them.
			this.LicenseService.JoinNode().ReplaceRegistry += LogError;
			this.LicenseService.ReplaceRegistry += new Action<Exception>(ReportError);
			this.LicenseService.ReplaceRegistry += new SolutionContext(this.ApplyLicense);
			this.LicenseService.LicenseApplied += new DockingPaneFactory(this.HandleLicenseApplied);

			ILicense license;
			// When this check on the pending powerup URL passes, the license comes from handling
			// that URL and the pending value is reset afterwards; otherwise the stored license is
			// validated.
			if (SolutionToken.ReplaceRegistry(AssemblyService.PendingPowerupUrl, NetworkFactory.addressHandle)) {
				license = await this.LicenseService.HandlePowerUpUrl(AssemblyService.PendingPowerupUrl);
				AssemblyService.PendingPowerupUrl = NetworkFactory.addressHandle;
			} else {
				license = this.LicenseService.ValidateLicense();
			}

			// Subscribed only after the first license is resolved, so powerup URLs that arrive
			// later go through HandlePowerupUrl instead of this startup path.
			AssemblyService.ReplaceRegistry += this.HandlePowerupUrl;

			license.Apply(license.EffectiveMode);

			// Generators are registered before settings are read because ValidatePingTypes checks
			// each stored PingTypeID against this list.
			this.RegisterPacketGenerators(license.EffectiveMode);

			this.SettingStorage = new SettingStorage(TextFileStack.addressHandle.etw);
			var serverConfigs = this.SettingStorage.GetServerSettings();

			this.ValidatePingTypes(serverConfigs);
			this.SettingStorage.GetLastEffectiveMode = this.GetLastEffectiveMode;
			// New server configurations get the same ID as the first generator in
			// RegisterPacketGenerators, which is added for every license mode, so they always
			// refer to a registered generator.
			this.SettingStorage.ServerConfigurationCreated += x => { x.Engine.PingTypeID = ContextTree.ReplaceRegistry(13989); };

			this.SettingStorage.EnsureDefaultSettingsCreated(license.EffectiveMode);

			string dataFolder = ViewDesigner.AppDataDirectory;
			// Settings are read again after EnsureDefaultSettingsCreated so the database folder
			// reflects any defaults it wrote.
			var optionsInitialized = this.SettingStorage.GetServerSettings();
			string databaseFolder = optionsInitialized.DatabaseFolder;
			// An empty DatabaseFolder keeps the app data directory; otherwise the folder is
			// created if missing, with permissions 511 (octal 0777), and used instead.
			if (!string.IsNullOrEmpty(databaseFolder)) {
				if (!NSFileManager.DefaultManager.FileExists(databaseFolder)) {
					var createDir = NSFileManager.DefaultManager.CreateDirectory(databaseFolder, true, new NSFileAttributes() {
						PosixPermissions = 511
					});
				}

				dataFolder = databaseFolder;
			}

			string databasePath = Path.Combine(dataFolder, ContextTree.ReplaceRegistry(92027));

			// The flag is taken before the empty file is created, so ReduceProject is still told
			// that the database is new even though the file exists by then.
			bool createDatabase = !File.Exists(databasePath);
			if (createDatabase) {
				var createFile = NSFileManager.DefaultManager.CreateFile(databasePath, NSData.FromArray(new byte[] { }), new NSFileAttributes() {
					PosixPermissions = 511
				});
			}

			this.SessionStorageManager = ControlOptions.ReduceProject(databasePath, createDatabase, SymbolEventArgs.addressHandle);
			this.SessionStorageManager.ReplaceRegistry += ReportError;

			// Initialize engine.
			this.PingServer = new FunctionAttribute(PcitureResolver.optionsInitialized, NSProcessInfo.ProcessInfo.OperatingSystemVersionString,
				Process.ReplaceRegistry.ToString(), IconToken.ReduceProject(), transport, this.SettingStorage, () => {
				// Callback given to the engine; it raises the calling thread's priority to 1.0,
				// the highest NSThread value.
				NSThread.Priority = 1.0d;
			}, PcitureSet.evp);

			var dnsLocatorAndService = new PathManager();
			this.PingServer.DnsResolver = dnsLocatorAndService;

			this.PingServer.OrderXmlFile(this.SessionStorageManager);
			this.PingServer.OrderXmlFile += new DialogSet(ReportError);
			this.PingServer.OrderXmlFile += new Action<Exception>(ex => {
				DriveProvider.Instance.ReplaceRegistry(ex, true);
			});
			this.PingServer.OrderXmlFile += new PathSet(this.OnNextTraceStarted);

			this.PingServer.EffectiveMode = this.GetEffectiveMode;
			this.PingServer.IncremementAdHocLoadCycles(5);
			// ToArray hands the engine a copy, so generators added to the list after this call are
			// not seen by it.
			this.PingServer.OrderXmlFile(this._packetGenerators.ToArray());
			this.AlertSystem = new AlertSystem(this.SessionStorageManager.AlertConfigStorage, this.PingServer, this.LicenseService, transport);

			this.ScreenService = new ScreenService.ScreenServer(new DeploymentQueue(), transport);
			// The alert system is exposed to scripts under two names, the engine under a third;
			// the last entry gives scripts the current license on demand.
			this.ScreenService.ScriptAddins.Add(ContextTree.ReplaceRegistry(47607), this.AlertSystem);
			this.ScreenService.ScriptAddins.Add(ContextTree.ReplaceRegistry(100779), this.AlertSystem);
			this.ScreenService.ScriptAddins.Add(ContextTree.ReplaceRegistry(47586), this.PingServer);
			this.ScreenService.ScriptAddinSetters.Add(ContextTree.ReplaceRegistry(5020), this.GetLicenseForScript);

			// Runs after AlertSystem and ScreenService exist, because alert registration reads
			// package resources through ScreenService and fills AlertSystem.
			this.RegisterAlerts(license.EffectiveMode);

			// A failure here is reported but does not stop startup.
			try { this.PingServer.HideBookmark(); } catch (Exception ex) { ReportError(ex); }

			// -1 means no limit; Free allows 1 collector and Standard 2. For example, a Free
			// license with 3 collectors gives 3 > 1, so StartNewSquad is called.
			var collectorLimit = -1;
			if (license.EffectiveMode == LicenseStatusMode.Free) {
				collectorLimit = 1;
			} else if (license.EffectiveMode == LicenseStatusMode.Standard) {
				collectorLimit = 2;
			}

			if (collectorLimit > 0) {
				if (this.PingServer.CollectorCount() > collectorLimit) {
					this.PingServer.StartNewSquad(ContextCollection.addressHandle);
				}
			}

			// Apply license mode settings.
			WebServer.RootWebResourcesPath = AspectConverter.OrderXmlFile(ContextTree.ReplaceRegistry(100792), true);
			// StartWebServer checks for Professional again against the license service's mode
			// before doing anything.
			if (license.IsProMode()) {
				this.StartWebServer();
			}

			// Attached last, so settings changes made during startup do not restart the web
			// server.
			this.PingServer.SettingsChangedEvent += new XmlFileAttribute(this.HandleAppSettingsChanged);
		}

		/// <summary>
		/// A null Configurations list counts as empty and entries without an Engine are skipped.
		/// Any PingTypeID that matches no registered generator is reset to the default generator's
		/// ID, and settings are saved once, only if at least one entry changed.
		/// </summary>
		private void ValidatePingTypes(ServerSettings serverSettings) {
			var hasChanges = false;
			var serverConfigDict = serverSettings.Configurations ?? new List<ServerConfiguration>();
			foreach (var serverConfig in serverConfigDict) {
				if (serverConfig.Engine != null) {
					var configTmp = serverConfig;
					if (!this._packetGenerators.Any(id => StubTable.ReplaceRegistry(configTmp.Engine.PingTypeID, id.ID))) {
						serverConfig.Engine.PingTypeID = ContextTree.ReplaceRegistry(13989);
						hasChanges = true;
					}
				}
			}

			if (hasChanges) {
				this.SettingStorage.SaveServerSettings(serverSettings);
			}
		}

		/// <summary>
		/// Blocks on the connection task's Result, so this waits until the server connection has
		/// been created before configuring the web server.
		/// </summary>
		private void StartWebServer() {
			if (this.LicenseService.ReplaceRegistry == LicenseStatusMode.Professional) {
				var serverConnection = ServerConnection.Create(null, this.PingServer, this.LicenseService,
					this.AlertSystem, this.ScreenService).Result;

				// Make sure web server do nok kill the app if there are issues
				WebServer.OnThreadException = ReportError;
				WebServer.OnPageException = LogError;

				// Set up screen setting
				WebServer.SettingStorage = this.SettingStorage;
				// The web server keeps this settings object until HandleAppSettingsChanged
				// replaces it.
				WebServer.Settings = this.SettingStorage.GetServerSettings().WebServerSettings;
				WebServer.CreateNGraphicsCanvas = CreateCanvas;

				WebServer.Connection = serverConnection;
				WebServer.PP2MachineInfo = IconToken.ReduceProject();
				WebServer.PP2Platform = PcitureResolver.optionsInitialized;
				WebServer.PP2os = ContextTree.ReplaceRegistry(14036);
				WebServer.PP2build = string.Empty;

				// The server is set up even when disabled, so enabling it later only needs Start.
				if (WebServer.Settings.ServerEnabled) {
					WebServer.Start();
				}
			}
		}

		/// <summary>
		/// Stops the server only when the enabled flag or the port differs, then starts it again if
		/// it changed and its running state disagrees with the new flag. Example: enabled, port
		/// 8080 to 8081 gives stop, then enabled true with IsRunning false, so Start; a change to
		/// any other setting only swaps the Settings object.
		/// </summary>
		private void HandleAppSettingsChanged(ISettingsChangedEventArgs obj) {
			var serverConfigs = this.PingServer.SettingStorage.GetServerSettings();
			var serverChanged = WebServer.ShouldServerBeEnabled != serverConfigs.WebServerSettings.ServerEnabled ||
				WebServer._LastPort != serverConfigs.WebServerSettings.Port;
			if (serverChanged) {
				WebServer.Stop();
			}

			WebServer.Settings = serverConfigs.WebServerSettings;
			if (serverChanged && WebServer.Settings.ServerEnabled != WebServer.IsRunning()) {
				WebServer.Start();
			}
		}

		/// <summary>
		/// Rebuilds the list on each call: the first generator for every mode, the second for any
		/// mode but Free, the third only when the flag is set and the environment value is
		/// non-empty, and the scripted one for Professional.
		/// </summary>
		private void RegisterPacketGenerators(LicenseStatusMode licenseMode) {
			this._packetGenerators = new List<PacketGenInfo>() {
				new PacketGenInfo() {
					ID = ContextTree.ReplaceRegistry(13989),
					Name = ContextTree.ReplaceRegistry(14047),
					CreateGenerator = info => new PartitionLoader(),
					CreateSettings = info => new OptionsService(),
					SettingMetaFactory = (info, settings) => {
						// Without settings there is no metadata; otherwise the stored metadata for
						// this ID gets the serialized settings.
						if (settings == null) return null;

						var metaStuff = this.SettingStorage.GetMetaStuff(info.ID);
						metaStuff.Settings = new MetaUI.MetaSettings(settings).Serialize();
						return metaStuff;
					}
				}
			};

			if (licenseMode != LicenseStatusMode.Free) {
				this._packetGenerators.Add(new PacketGenInfo() {
					ID = ContextTree.ReplaceRegistry(14056),
					Name = ContextTree.ReplaceRegistry(14093),
					CreateGenerator = info => new NetworkAttribute(),
					CreateSettings = info => new DiskSettings(),
					SettingMetaFactory = (info, settings) => {
						if (settings == null) return null;

						var metaStuff = this.SettingStorage.GetMetaStuff(info.ID);
						metaStuff.Settings = new MetaUI.MetaSettings(settings).Serialize();
						return metaStuff;
					}
				});
			}

			if (ConnectionSerializer.BackdoorEnabled) {
				var backdoorEnv = StoreOptions.ReplaceRegistry();
				if (!string.IsNullOrEmpty(backdoorEnv)) {
					this._packetGenerators.Add(new PacketGenInfo() {
						ID = ContextTree.ReplaceRegistry(14100),
						Name = ContextTree.ReplaceRegistry(14137),
						CreateGenerator = info => new StoreOptions(),
						CreateSettings = info => new VectorSet(),
						SettingMetaFactory = (info, settings) => new MetaStuff {
							Traits = string.Empty,
							Template = ContextTree.ReplaceRegistry(14855),
							Settings = ContextTree.ReplaceRegistry(14855),
						}
					});
				}
			}

			if (licenseMode == LicenseStatusMode.Professional) {
				// Each mode's generators are added in this order, so the default generator always
				// stays first in the list.
				this.RegisterJavascriptGenerator(ContextTree.ReplaceRegistry(14156));
			}
		}

		/// <summary>
		/// Reads a JSON descriptor from networkFolder for the generator's ID, name and other
		/// parameters. The script code, settings and metadata files it names are read again on each
		/// factory call, relative to the same folder. Invalid JSON makes JObject.Parse throw, and
		/// nothing here catches it.
		/// </summary>
		private void RegisterJavascriptGenerator(string networkFolder) {
			var networkStorageJson = JObject.Parse(AspectConverter.RebuildDatabase(Path.Combine(networkFolder, ContextTree.ReplaceRegistry(14179)), true));

			this._packetGenerators.Add(new PacketGenInfo() {
				ID = networkStorageJson.Value<string>(ContextTree.ReplaceRegistry(14204)),
				Name = networkStorageJson.Value<string>(ContextTree.ReplaceRegistry(14209)),
				CreateGenerator = infoService => {
					// The script text is fetched each time the generator asks for it, not cached
					// at registration.
					return new JavascriptPacketGen(infoService) {
						GetEngineJavascriptCode = () => AspectConverter.RebuildDatabase(Path.Combine(networkFolder, infoService.OtherParameters.Value<string>(ContextTree.ReplaceRegistry(100855))), true),
					};
				},
				CreateSettings = infoService => {
					// Settings are deserialized into an ExpandoObject, so their fields come from
					// the JSON file alone rather than from a fixed class.
					var serializedSettings = AspectConverter.RebuildDatabase(Path.Combine(networkFolder, infoService.OtherParameters.Value<string>(ContextTree.ReplaceRegistry(100799))), true);
					return new JavascriptPacketGenSettings {
						Settings = JsonConvert.DeserializeObject<ExpandoObject>(serializedSettings, new ExpandoObjectConverter())
					};
				},
				SettingMetaFactory = (infoService, settings) => {
					// Traits and template paths come from the descriptor's parameters; their file
					// contents are read when the metadata is built.
					var metaTraits = Path.Combine(networkFolder, infoService.OtherParameters.Value<string>(ContextTree.ReplaceRegistry(100832)));
					var metaTemplate = Path.Combine(networkFolder, infoService.OtherParameters.Value<string>(ContextTree.ReplaceRegistry(14663)));

					return new MetaStuff {
						Traits = AspectConverter.RebuildDatabase(metaTraits, true),
						Template = AspectConverter.RebuildDatabase(metaTemplate, true),
						Settings = new MetaUI.MetaSettings(settings).Serialize()
					};
				},
				OtherParameters = networkStorageJson
			});
		}

		// Initialize Alerts
		private void RegisterAlerts(LicenseStatusMode licenseMode) {
			// Register alert actions:
			this.ReplaceRegistry<LogToFile>(ContextTree.ReplaceRegistry(14218), info => {
				// A log action with no file set gets a default path in the app log directory,
				// built from its DefaultLogFileName.
				if (string.IsNullOrEmpty(info.LogFile)) {
					info.LogFile = Path.Combine(ViewDesigner.AppLogDirectory, string.Format(ContextTree.ReplaceRegistry(14860), info.DefaultLogFileName));
				}
			});
			this.ReplaceRegistry<PlaySound>(ContextTree.ReplaceRegistry(14271), info => {
				info.HandleSoundCallback = DockingPaneInvoker.ReplaceRegistry;
			});
			this.ReplaceRegistry<WebRestCall>(ContextTree.ReplaceRegistry(14324), null);

			// Pro features
			if (licenseMode == LicenseStatusMode.Professional) {
				// This action is registered only for a Professional license.
				this.ReplaceRegistry<ModifySummary>(ContextTree.ReplaceRegistry(14381), null);
			}

			// Email actions render with CreateEmailCanvas and report the same platform values that
			// StartWebServer gives the web server.
			this.ReplaceRegistry<SendEmail>(ContextTree.ReplaceRegistry(14442), info => {
				info.CreatePlatformCanvas = CreateEmailCanvas;
				info.PP2ExportPlatformInfo = GetPlatformInfo;
			});

			// Register alert conditions:
			this.AlertSystem.AlertConditions.Clear();
			// The condition set is cleared just before, so running RegisterAlerts again starts
			// from an empty set.
			this.ReplaceRegistry<LatencyOverTimeCondition>(ContextTree.ReplaceRegistry(14495));
			this.ReplaceRegistry<LatencySampleCountCondition>(ContextTree.ReplaceRegistry(14566));
		}

		/// <summary>
		/// Returns an empty string when there is no file name, so a missing package entry gives an
		/// empty include name instead of a path.
		/// </summary>
		private string BuildIncludePath(string p, string s) {
			if (string.IsNullOrEmpty(s)) {
				return string.Empty;
			}

			return string.Format(ContextTree.ReplaceRegistry(14826), p, s);
		}

		/// <summary>
		/// Collectors are paused only when the license is not entitled and its mode is not Free.
		/// The null-conditional call covers events that arrive before the engine is created.
		/// </summary>
		private void HandleLicenseApplied(ILicense v) {
			//Check settings immediately
			if (v.Entitled == false) {
				if (v.EffectiveMode != LicenseStatusMode.Free) {
					this.PingServer?.PauseAllRunningCollectors();
				}
			}
		}

		/// <summary>
		/// One instance is created only to read TypeID and TypeName; Constructor makes a fresh
		/// instance each time and stamps it with that ID. The condition's package JSON is read
		/// through ScreenService, and its optional include file names are joined to path.
		/// </summary>
		public void ReplaceRegistry<A>(string path) where A : AlertCondition, new() {
			var alertConditionType = new AlertConditionType();
			var alert = new A();
			alertConditionType.ID = alert.TypeID;
			alertConditionType.Name = alert.TypeName;
			alertConditionType.Constructor = () => {
				var alertInstance = new A();
				alertInstance.ConditionType = alertConditionType.ID;
				return alertInstance;
			};
			alertConditionType.Path = path;

			// JObject.Parse throws if the resource is not valid JSON, and this method does not
			// catch it.
			var package = JObject.Parse(this.ScreenService.GetStringResource(FunctionService.ReplaceRegistry(ContextTree.ReplaceRegistry(14621), path, ContextTree.ReplaceRegistry(14636))));
			alertConditionType.Package = package;
			alertConditionType.EditorIncludeFilename = this.BuildIncludePath(path, package.Value<string>(ContextTree.ReplaceRegistry(14663)));
			alertConditionType.MetaIncludeFilename = this.BuildIncludePath(path, package.Value<string>(ContextTree.ReplaceRegistry(14686)));
			alertConditionType.ClientJSFilename = this.BuildIncludePath(path, package.Value<string>(ContextTree.ReplaceRegistry(14703)));

			this.AlertSystem.AlertConditions.Add(alertConditionType.ID, alertConditionType);
		}

		private void OnNextTraceStarted(INextTraceStartedEventArgs obj) {
		}

		/// <summary>
		/// Used for failures on threads and events; LogError sends page-level and node errors to a
		/// different DriveProvider method.
		/// </summary>
		private static void ReportError(Exception a) {
			DriveProvider.Instance.ReplaceRegistry(a);
		}

		private static void LogError(Exception a) {
			DriveProvider.Instance.JoinNode(a);
		}

		/// <summary>
		/// Canvas for web server rendering at resolution 1.0 on the current platform;
		/// CreateEmailCanvas uses ApplePlatform explicitly.
		/// </summary>
		private static IImageCanvas CreateCanvas(Size size) {
			var resolution = 1.0d;
			return Platforms.Current.CreateImageCanvas(size, resolution, true);
		}

		private ILicense GetCurrentLicense() {
			// if license required by server call this method so it will refresh the license status and re issue license
			return this.LicenseService.GetCurrent();
		}

		private void ApplyLicense(ILicense args) {
			this.LicenseService.ApplyLicense(args.ID, args.EffectiveMode);
		}

		/// <summary>
		/// The returned task is not awaited, so the handler returns immediately; the null check
		/// covers a URL event that arrives before LicenseService is set.
		/// </summary>
		private void HandlePowerupUrl(Uri powerupUri) {
			var service = this.LicenseService;
			if (service != null) {
				var downloadTask = service.HandlePowerUpUrl(powerupUri);
			}
		}

		/// <summary>
		/// Given to SettingStorage; it returns the same value as GetEffectiveMode, which the engine
		/// uses.
		/// </summary>
		private LicenseStatusMode GetLastEffectiveMode() {
			return this.LicenseService.GetCurrent().EffectiveMode;
		}

		private LicenseStatusMode GetEffectiveMode() {
			return this.LicenseService.GetCurrent().EffectiveMode;
		}

		private ILicense GetLicenseForScript() {
			return this.LicenseService.GetCurrent();
		}

		private static IImageCanvas CreateEmailCanvas(Size size) {
			var resolution = 1.0d;
			var platform = new ApplePlatform();
			return platform.CreateImageCanvas(size, resolution, true);
		}

		/// <summary>
		/// Returns the same version, platform and build values that StartWebServer assigns to the
		/// web server's PP2 fields.
		/// </summary>
		private static void GetPlatformInfo(out string version, out PcitureResolver platform, out string buildType, out string buildPlatform) {
			version = IconToken.ReduceProject();
			platform = PcitureResolver.optionsInitialized;
			buildType = ContextTree.ReplaceRegistry(14036);
			buildPlatform = string.Empty;
		}
	}
}
