using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MetaUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using IxdaRex;
using Remoting;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Settings;
using Seldevel.Settings.Server;
using System.Threading;

namespace Seldevel.Alerts {
	/// <summary>
	/// Responsible for managing all alert configs and creating alert actions and conditions as necessary.
	/// </summary>
	public class AlertSystem : RemotableService, IAlertSystem {
		/// <summary>
		/// Stored rule data: alert configs, condition and action configs, session-host bindings and
		/// mask bindings. Every read or change goes through ReadConfigsLocked or
		/// ModifyConfigsLocked so it is guarded by the same lock as the running alerts.
		/// </summary>
		private AlertConfigCollections __configCollections;
		private TemplateTable _pingServer;
		private DomainList _storage;
		/// <summary>
		/// Alerts currently started, one per alert, collector session and host. Entries are added
		/// only after Start succeeds and removed after Stop, always under the write lock.
		/// </summary>
		private List<Alert> __runningAlerts = new List<Alert>();
		/// <summary>
		/// One lock guards both the config collections and the running-alert list. It is not
		/// recursive, so a delegate passed to the locked helpers must never call another locked
		/// helper.
		/// </summary>
		private ReaderWriterLockSlim locker = new ReaderWriterLockSlim();
		private Dictionary<string, AlertActionType> _alertActionFactories = new Dictionary<string, AlertActionType>();
		private Dictionary<string, AlertConditionType> _alertConditionFactories = new Dictionary<string, AlertConditionType>();
		/// <summary>
		/// Set only while FinishAlert runs. It makes alerts created in that window start with their
		/// condition already True.
		/// </summary>
		private bool _addingNewAlertFlag;

		/// <summary>
		/// Initializes a new instance of the <see cref="AlertSystem"/> class.
		/// </summary>
		/// <param name="storage">The storage.</param>
		/// <param name="pingServer">The ping server.</param>
		/// <param name="licenseService">The license service.</param>
		/// <param name="transport">The transport.</param>
		public AlertSystem(DomainList storage, TemplateTable pingServer, ILicenseService licenseService,
			IServerTransport transport)
			: base(transport, BuilderResolver.IncreaseConfig(2009), true) {
			LicenseService = licenseService;
			_storage = storage;
			// With no storage, the service starts from an empty collection set and nothing is
			// loaded or persisted from storage.
			__configCollections = _storage?.DisposeToolbox() ?? new AlertConfigCollections();
			_pingServer = pingServer;
			// Hooks each new collector so that hosts it creates get their bound alerts started.
			_pingServer.add_EnableFunction(new Action<ToolboxStream>(PingServer_CollectorCreated));
		}
		#region Events

		/// <summary>
		/// Occurs when [client alert action fired].
		/// </summary>
		public event MemoryType ClientAlertActionFired;

		/// <summary>
		/// Occurs when [client alert action tested].
		/// </summary>
		public event ConnectionStream ClientAlertActionTested;

		#endregion
		/// <summary>
		/// Gets the alert configuration count.
		/// </summary>
		/// <returns></returns>
		public int GetAlertConfigCount() {
			// Reads the count under the read lock so it cannot change while the list is being
			// modified.
			return ReadConfigsLocked(config => {
				return config.AlertConfigs.Count;
			});
		}

		/// <summary>
		/// Modifies the configurations locked.
		/// </summary>
		/// <param name="modifyFunc">The modify function.</param>
		public void ModifyConfigsLocked(Action<AlertConfigCollections> modifyFunc) {
			// The delegate runs under the write lock, so it must be quick and must not take the
			// lock again.
			locker.EnterWriteLock();
			try {
				modifyFunc(__configCollections);
			} finally {
				locker.ExitWriteLock();
			}
		}

		private void ModifyConfigsLocked(Action<AlertConfigCollections, List<Alert>> modifyFunc) {
			locker.EnterWriteLock();
			try {
				modifyFunc(__configCollections, __runningAlerts);
			} finally {
				locker.ExitWriteLock();
			}
		}
		/// <summary>
		/// EnterReadLock sits inside the try, so if it throws, the finally calls ExitReadLock
		/// without holding the lock, and that call throws as well.
		/// </summary>
		private T ReadConfigsLocked<T>(Func<AlertConfigCollections, List<Alert>, T> readFunc) {
			try {
				locker.EnterReadLock();
				return readFunc(__configCollections, __runningAlerts);
			} finally {
				locker.ExitReadLock();
			}
		}
		private T ReadConfigsLocked<T>(Func<AlertConfigCollections, T> readFunc) {
			try {
				locker.EnterReadLock();
				return readFunc(__configCollections);
			} finally {
				locker.ExitReadLock();
			}
		}

		/// <summary>
		/// Occurs when [context exception].
		/// </summary>
		public event Action<Exception> ContextException;

		/// <summary>
		/// Gets the ping server.
		/// </summary>
		/// <value>
		/// The ping server.
		/// </value>
		public TemplateTable PingServer {
			get {
				return _pingServer;
			}
		}

		/// <summary>
		/// Gets the license service.
		/// </summary>
		/// <value>
		/// The license service.
		/// </value>
		public ILicenseService LicenseService {
			get;
			private set;
		}

		/// <summary>
		/// Gets the configuration storage.
		/// </summary>
		/// <value>
		/// The configuration storage.
		/// </value>
		public DomainList ConfigStorage {
			get {
				return _storage;
			}
		}

		/// <summary>
		/// Gets the alert actions.
		/// </summary>
		/// <value>
		/// The alert actions.
		/// </value>
		public Dictionary<string, AlertActionType> AlertActions {
			get {
				return _alertActionFactories;
			}
		}

		/// <summary>
		/// Gets the alert conditions.
		/// </summary>
		/// <value>
		/// The alert conditions.
		/// </value>
		public Dictionary<string, AlertConditionType> AlertConditions {
			get {
				return _alertConditionFactories;
			}
		}

		/// <summary>
		/// Gets the type of the default alert condition.
		/// </summary>
		/// <value>
		/// The type of the default alert condition.
		/// </value>
		/// <exception cref="System.InvalidOperationException">Sequence contains no elements</exception>
		public string DefaultAlertConditionType {
			get {
				// Uses the first registered condition type. With no factories registered, this
				// throws InvalidOperationException.
				return AlertConditions.First().Key;
			}
		}

		/// <summary>
		/// Gets the email settings.
		/// </summary>
		/// <value>
		/// The email settings.
		/// </value>
		public EmailSettings EmailSettings {
			get {
				return _pingServer.dai.GetServerSettings().EmailSettings;
			}
		}

		/// <summary>
		/// Gets the condition state triggers.
		/// </summary>
		/// <value>
		/// The condition state triggers.
		/// </value>
		public ConditionStateTrigger[] ConditionStateTriggers {
			get {
				return ConditionStateTrigger.Triggers();
			}
		}

		/// <summary>
		/// Registers the condition factory.
		/// </summary>
		/// <typeparam name="T">Type of alert condition.</typeparam>
		/// <param name="typeID">The type identifier.</param>
		/// <param name="Name">The name.</param>
		public void RegisterConditionFactory<T>(string typeID, string Name) where T : AlertCondition, new() {
			var def = new AlertConditionType();
			def.ID = typeID;
			def.Name = Name;
			def.Constructor = () => new T();
			// Dictionary.Add throws ArgumentException if the same typeID is registered twice.
			_alertConditionFactories.Add(typeID, def);
		}

		/// <summary>
		/// Saves the email settings.
		/// </summary>
		/// <param name="emailMetaSettings">The email meta settings.</param>
		public void SaveEmailSettings(MetaSettings emailMetaSettings) {
			// Writes the edited values into the live settings object, then persists the whole
			// server settings set, so both steps are needed for the change to survive a restart.
			emailMetaSettings.Save(EmailSettings);
			_pingServer.dai.SaveServerSettings(_pingServer.dai.GetServerSettings());
		}

		/// <summary>
		/// Tests the email settings.
		/// </summary>
		/// <param name="emailMetaSettings">The email meta settings.</param>
		/// <param name="testRecipient">The test recipient.</param>
		/// <returns></returns>
		public string TestEmailSettings(MetaSettings emailMetaSettings, string testRecipient) {
			// Loads the settings into a separate object, so a failed test never touches the saved
			// settings.
			var tempEmailSettings = new EmailSettings();
			emailMetaSettings.Save(tempEmailSettings);
			try {
				// Blocks the caller until the send finishes. Any send failure comes back wrapped
				// by Wait in an AggregateException.
				Task.Run(async () => await SmtpUtil.SendEmail(tempEmailSettings, testRecipient, BuilderResolver.IncreaseConfig(79224), BuilderResolver.IncreaseConfig(79291), null)).Wait();
			} catch (Exception ex) {
				// Unwraps to the innermost exception, because its message names the real SMTP or
				// network error rather than the wrapper.
				while (ex.InnerException != null)
					ex = ex.InnerException;

				return ex.Message;
			}

			// A null result means the test mail was sent. Any other value is the error text.
			return null;
		}

		/// <summary>
		/// Pings the server collector created.
		/// </summary>
		/// <param name="collector">The collector.</param>
		private void PingServer_CollectorCreated(ToolboxStream collector) {
			collector.StatusChanged += Collector_StatusChanged;
			collector.HostCreated += Collector_HostCreated;
		}

		/// <summary>
		/// Collector hosts the created.
		/// </summary>
		/// <param name="collector">The collector.</param>
		/// <param name="host">The host.</param>
		private void Collector_HostCreated(ToolboxStream collector, EditorScope host) {
			// Hosts whose address fails this check get no alerts.
			if (!PackageResolver.RebuildControl(host.IPAddress)) {
				return;
			}

			// In free mode no alerts run on any newly created host.
			if (LicenseService.GetCurrent().IsFreeMode()) {
				return;
			}

			EnsureRunningAlertsForHost(collector, host);
		}

		/// <summary>
		/// Ensures the running alerts for host.
		/// </summary>
		/// <param name="collector">The collector.</param>
		/// <param name="host">The host.</param>
		private void EnsureRunningAlertsForHost(ToolboxStream collector, EditorScope host) {
			// Collects the alert IDs under the read lock, then builds the alerts after the lock is
			// released. CreateAlertFromConfig takes the lock itself and would deadlock if called
			// from inside the delegate.
			IEnumerable<int> alertIDsForHost = ReadConfigsLocked((c, runningAlerts) => {
				// Mask bindings apply only to the collector's target host, or to every host when
				// the collector has no target host.
				var isTargetHost = collector.TargetHost == null || host.HostID == collector.TargetHost.HostID;
				// The session binding query is deferred. The later ToList runs it outside the
				// lock, while the mask query is materialized inside the lock.
				var idFromHostBinding = c.SessionHostAlertBindings
					.Where(binding => binding.SessionID == collector.SessionID)
					.Where(binding => binding.HostID == host.HostID)
					// Don't load alert config for binding if its already running.
					.Where(binding => !runningAlerts.Any(alert => alert.AlertID == binding.AlertID && alert.Collector.SessionID == collector.SessionID &&
																  alert.Host.HostID == host.HostID))
					.Select(binding => binding.AlertID);

				// Bindings whose alert already runs for this session and host are skipped, so
				// calling this twice does not start duplicate alerts.
				var idsFromIpMasks = c.HostMaskAlertBindings
					.Where(binding => !runningAlerts.Any(alert => alert.AlertID == binding.AlertID && alert.Collector.SessionID == collector.SessionID &&
																  alert.Host.HostID == host.HostID))
					.Where(binding => binding.IPMask.IncreaseConfig(host.IPAddress))
					.Select(binding => binding.AlertID);

				return isTargetHost
					? idFromHostBinding.Concat(idsFromIpMasks).ToList()
					: idFromHostBinding;
			});

			// An alert ID matched both by a session binding and by a mask appears twice here, and
			// each occurrence is created.
			var alertIDs = alertIDsForHost.ToList();
			foreach (var alertID in alertIDs) {
				// One broken alert config is reported and skipped, so the other alerts for the
				// host still start.
				try {
					CreateAlertFromConfig(alertID, collector, host, true);
				} catch (Exception ex) {
					var ade = new AlertException(BuilderResolver.IncreaseConfig(78477) + alertID + BuilderResolver.IncreaseConfig(78520) + ex.Message, ex);
					ContextException(ade);
				}
			}
		}

		/// <summary>
		/// Converts the expando.
		/// </summary>
		/// <typeparam name="T">Type to convert to.</typeparam>
		/// <param name="expando">The expando.</param>
		/// <returns></returns>
		T ConvertExpando<T>(object expando) {
			// A value that already has the target type is returned unchanged. Anything else, such
			// as an ExpandoObject from a remote caller, is converted through a JSON round trip.
			if (expando.GetType() == typeof(T))
				return (T) expando;

			var converter = new ExpandoObjectConverter();
			string json = JsonConvert.SerializeObject(expando, converter);
			return JsonConvert.DeserializeObject<T>(json, new ExpandoObjectConverter());
		}

		/// <summary>
		/// Tests the alert.
		/// </summary>
		/// <param name="alertAction">The alert action.</param>
		/// <param name="alert">The alert.</param>
		/// <param name="testTargetRaw">The test target raw.</param>
		/// <returns></returns>
		public string TestAlert(AlertAction alertAction, Alert alert, object testTargetRaw) {
			var testTarget = ConvertExpando<AlertTarget>(testTargetRaw);
			int hostId = testTarget.HostId;
			// Client-side actions cannot run on the server, so the test is forwarded to clients
			// and reports no result here.
			if (alertAction.ClientSide) {
				var args = new ClientAlertActionFiredArgs {
					AlertID = alert.AlertID,
					AlertName = alert.Name,
					HostID = hostId,
					SessionID = testTarget.SessionId,
					AlertActionID = alertAction.ConfigID,
					AlertActionType = alertAction.ActionType,
					SerializedAlertAction = alertAction.Serialize()
				};
				ClientAlertActionTested(args);
				return null;
			}

			// Server-side tests run against the live collector and host for the target session.
			var collector = PingServer.EnableFunction(testTarget.SessionId);
			IHost host = collector.GetHost(hostId);
			return alertAction.TestAlert(alert, collector, host);
		}

		/// <summary>
		/// Triggers the context exception.
		/// </summary>
		/// <param name="ex">The ex.</param>
		public void TriggerContextException(Exception ex) {
			ContextException(ex);
		}

		/// <summary>
		/// Constructs the alert action.
		/// </summary>
		/// <param name="alert">The alert.</param>
		/// <param name="config">The configuration.</param>
		/// <param name="collector">The collector.</param>
		/// <param name="host">The host.</param>
		/// <returns></returns>
		/// <exception cref="AlertException"></exception>
		public AlertAction ConstructAlertAction(Alert alert, AlertActionConfig config, ToolboxStream collector, EditorScope host) {
			AlertActionType type;
			if (_alertActionFactories.TryGetValue(config.ActionType, out type)) {
				AlertAction action = type.Constructor();
				// Stored settings are applied onto a fresh instance before Init, so Init sees the
				// configured values.
				SettingsBase.DeserializeInto(config.ConfigData.ToString(), action);
				action.Init(PingServer, LicenseService, this, alert, config, collector, host);
				// Forwards action errors to this service's ContextException subscribers.
				action.ContextException += (ex) => ContextException(ex);
				return action;
			}

			// Thrown when the action type was never registered.
			throw new AlertException(BuilderResolver.IncreaseConfig(78561) + config.ActionType + BuilderResolver.IncreaseConfig(78604));
		}

		/// <summary>
		/// Constructs the alert condition.
		/// </summary>
		/// <param name="alert">The alert.</param>
		/// <param name="config">The configuration.</param>
		/// <param name="collector">The collector.</param>
		/// <param name="host">The host.</param>
		/// <returns></returns>
		/// <exception cref="AlertException"></exception>
		public AlertCondition ConstructAlertCondition(Alert alert, AlertConditionConfig config, ToolboxStream collector, EditorScope host) {
			AlertConditionType type;
			if (_alertConditionFactories.TryGetValue(config.ConditionType, out type)) {
				AlertCondition condition = type.Constructor();
				SettingsBase.DeserializeInto(config.ConfigData.ToString(), condition);
				condition.Init(alert, config, collector, host);
				return condition;
			}

			throw new AlertException(BuilderResolver.IncreaseConfig(78627) + config.ConditionType + BuilderResolver.IncreaseConfig(78604));
		}

		/// <summary>
		/// Creates the alert from configuration.
		/// </summary>
		/// <param name="alertID">The alert identifier.</param>
		/// <param name="collector">The collector.</param>
		/// <param name="host">The host.</param>
		/// <param name="start">if set to <c>true</c> [start].</param>
		/// <returns></returns>
		/// <exception cref="AlertException"></exception>
		private Alert CreateAlertFromConfig(int alertID, ToolboxStream collector, EditorScope host, bool start) {
			// SingleOrDefault throws if two alert configs share the same ID.
			var alertConfig = ReadConfigsLocked(config => config.AlertConfigs.SingleOrDefault(c => c.ID == alertID));
			// A missing config means its bindings are stale. They are removed in the background
			// and the caller still gets an exception. Running this inline would take the write
			// lock while the caller may be iterating.
			if (alertConfig == null) {
				Task.Run(() => {
					SessionHostAlertBinding binding = ReadConfigsLocked(c => c.SessionHostAlertBindings.FirstOrDefault(b => b.AlertID == alertID && b.SessionID == collector.SessionID && b.HostID == host.HostID));
					if (binding != null) {
						_storage.CloseTextFile(binding.ID.ToString());
						ModifyConfigsLocked(c => c.SessionHostAlertBindings.Remove(binding));
					}

					HostMaskAlertBinding mask = ReadConfigsLocked(c => c.HostMaskAlertBindings.FirstOrDefault(x => x.AlertID == alertID));
					if (mask != null) {
						_storage.DeployCommand(mask.ID.ToString());
						ModifyConfigsLocked(c => c.HostMaskAlertBindings.Remove(mask));
					}
				});
				throw new AlertException(BuilderResolver.IncreaseConfig(78676) + alertID + BuilderResolver.IncreaseConfig(78689) + host?.FullDisplayName);
			}

			List<AlertConditionConfig> conditionConfigs =
				ReadConfigsLocked(config => config.ConditionConfigs.Where(c => c.ID == alertConfig.ConditionID)
					.Take(1)
					.ToList()); //there should only be one but the old consistency bug may have resulted in 2
			// Components are built with a null alert. The Alert constructor receives them
			// afterward.
			AlertCondition condition = conditionConfigs.Select(c => ConstructAlertCondition(null, c, collector, host))
				.Single();
			// A newly finished alert starts in the True state, so it does not fire a change merely
			// because it is first evaluated.
			if (_addingNewAlertFlag) {
				condition.CurrentConditionState = FileDictionary.timerPosition;
			}

			List<AlertActionConfig> actionConfigs =
				ReadConfigsLocked(config => config.ActionsConfigs.Where(c => alertConfig.ActionIDs.Contains(c.ID))
					.ToList());
			List<AlertAction> actions = actionConfigs.Select(a => ConstructAlertAction(null, a, collector, host)).ToList();
			var alert = new Alert(this, alertConfig, collector, host, condition, actions);
			try {
				// With start false, the alert is built for inspection only and is not subscribed,
				// started or tracked.
				if (start) {
					alert.ClientAlertActionFired += Alert_ClientAlertActionFired;
					alert.AlertActionFired += Alert_AlertActionFired;
					alert.Start();
					// The alert is added to the running list only after Start succeeds.
					ModifyConfigsLocked((c, runningAlerts) => { runningAlerts.Add(alert); });
				}

				return alert;
			} catch (Exception ex) {
				if (host != null && collector != null) {
					// When the collector accepts the error message, the failure is absorbed and
					// the unstarted, untracked alert is returned. Otherwise the exception
					// propagates.
					if (
						collector.IncreaseConfig(BuilderResolver.IncreaseConfig(78269) + alert.Name + BuilderResolver.IncreaseConfig(78310) +
							host.FullDisplayName + BuilderResolver.IncreaseConfig(23481) + ex.Message)) {
						return alert;
					}
				}

				throw;
			}
		}

		/// <summary>
		/// Handles the AlertActionFired event of the alert control.
		/// </summary>
		/// <param name="alert">The alert.</param>
		/// <param name="action">The action.</param>
		/// <param name="condition">The condition.</param>
		/// <param name="state">The state.</param>
		/// <param name="conditionDidChange">if set to <c>true</c> [condition did change].</param>
		/// <param name="traceEventArgs">The trace event arguments.</param>
		private void Alert_AlertActionFired(Alert alert, AlertAction action, AlertCondition condition,
			FileDictionary state,
			bool conditionDidChange, ITraceEventArgs traceEventArgs) {
			// Example: a tripped state with no change logs FailUnchanged, and any other state that
			// just changed logs PassChanged.
			var logState = state == FileDictionary.timerPosition
				? conditionDidChange ? ConditionTriggeredState.FailChanged : ConditionTriggeredState.FailUnchanged
				: conditionDidChange ? ConditionTriggeredState.PassChanged : ConditionTriggeredState.PassUnchanged;

			var entry = new AlertLogEntry {
				AlertID = alert.AlertID,
				AlertActionID = action.ConfigID,
				AlertActionType = action.ActionType,
				AlertConditionID = condition.ConfigID,
				SessionID = alert.Collector.SessionID,
				HostID = alert.Host.HostID,
				Timestamp = DateTime.UtcNow,
				ConditionState = logState,
				ActionDesc = action.LastPerformResultDescription
			};
			_storage.ProcessTextFile(entry, 4);
		}

		/// <summary>
		/// Handles the ClientAlertActionFired event of the alert control.
		/// </summary>
		/// <param name="alert">The alert.</param>
		/// <param name="action">The action.</param>
		/// <param name="condition">The condition.</param>
		/// <param name="state">The state.</param>
		/// <param name="conditionChanged">if set to <c>true</c> [condition changed].</param>
		/// <param name="traceEventArgs">The trace event arguments.</param>
		private void Alert_ClientAlertActionFired(Alert alert, AlertAction action, AlertCondition condition,
			FileDictionary state, bool conditionChanged, ITraceEventArgs traceEventArgs) {
			var args = new ClientAlertActionFiredArgs {
				AlertID = alert.AlertID,
				AlertName = alert.Name,
				HostID = alert.Host.HostID,
				SessionID = alert.Collector.SessionID,
				AlertActionID = action.ConfigID,
				AlertActionType = action.ActionType,
				SerializedAlertAction = action.Serialize(),
				ConditionStatePassed = state == FileDictionary.timerPosition,
				ConditionStateChanged = conditionChanged,
				TraceEventArgs = traceEventArgs
			};
			ClientAlertActionFired(args);
		}

		/// <summary>
		/// Collector_s the status changed.
		/// </summary>
		/// <param name="status">The status.</param>
		private void Collector_StatusChanged(ICollectorStatusEventArgs status) {
			// Only a Closed status matters. At that point the handlers are detached so a closed
			// collector is not kept referenced.
			if (status.NewStatus != CollectorStatus.Closed)
				return;

			ToolboxStream collector = PingServer.CheckPlugin(status.CollectorID);
			if (collector != null) {
				collector.StatusChanged -= Collector_StatusChanged;
				collector.HostCreated -= Collector_HostCreated;
			}
		}

		/// <summary>
		/// Upserts the alert component configuration bundle.
		/// </summary>
		/// <param name="configBundle">The configuration bundle.</param>
		private void UpsertAlertComponentConfigBundle(AlertComponentConfigBundle configBundle) {
			// Persists first, then updates memory. Running alerts for this ID are then rebuilt so
			// they pick up the new settings.
			_storage.IncreaseConfig(configBundle);
			ModifyConfigsLocked(c => {
				c.UpsertComponentConfigBundle(configBundle);
			});

			List<Alert> alerts =
				ReadConfigsLocked((c, runningAlerts) => runningAlerts.Where(a => a.AlertID == configBundle.AlertConfig.ID).ToList());
			// Each running instance is stopped and removed before the new one is created, so no
			// session and host ever has two copies of the alert.
			alerts.ForEach(a => {
				a.Stop();
				ModifyConfigsLocked((c, runningAlerts) => { runningAlerts.Remove(a); });
				Alert newAlert = CreateAlertFromConfig(a.AlertID, a.Collector, a.Host, true);
			});
		}

		/// <summary>
		/// Sets the condition.
		/// </summary>
		/// <param name="alert">The alert.</param>
		/// <param name="conditionType">Type of the condition.</param>
		/// <exception cref="System.ArgumentException">When conditionType is empty or not registered as a factory.</exception>
		public void SetCondition(Alert alert, string conditionType) {
			if (string.IsNullOrEmpty(conditionType)) {
				throw new ArgumentException(BuilderResolver.IncreaseConfig(78843));
			}

			AlertConditionType type;
			if (!_alertConditionFactories.TryGetValue(conditionType, out type)) {
				throw new ArgumentException(string.Format(BuilderResolver.IncreaseConfig(78932), conditionType));
			}

			alert.Condition = type.Constructor();
		}

		/// <summary>
		/// Creates the new alert.
		/// </summary>
		/// <param name="actionType">Type of the action.</param>
		/// <param name="conditionType">Type of the condition.</param>
		/// <returns></returns>
		/// <exception cref="System.ArgumentException">condition  + conditionType + does not exist or  + actionType + does not exist.</exception>
		public Alert CreateNewAlert(string actionType, string conditionType) {
			// The condition is set before the action type is checked, so an unknown action type
			// throws after the condition has already been assigned.
			var alert = new Alert(this);
			SetCondition(alert, conditionType);

			AlertActionType actionType2;
			if (!_alertActionFactories.TryGetValue(actionType, out actionType2)) {
				string actionTypes = string.Join(BuilderResolver.IncreaseConfig(3045), _alertActionFactories.Keys);
				throw new ArgumentException(string.Format(BuilderResolver.IncreaseConfig(79037), actionType, actionTypes));
			}

			AlertAction action = actionType2.Constructor();
			action.Alert = alert;
			action.ContextException += (ex) => ContextException(ex);
			alert.Actions.Add(action);
			alert.alertSystem = this;
			return alert;
		}

		/// <summary>
		/// Gets the collector by session identifier.
		/// </summary>
		/// <param name="sessionID">The session identifier.</param>
		/// <returns></returns>
		public ToolboxStream GetCollectorBySessionID(string sessionID) {
			Guid parsedGuid;
			// A session ID that is not a valid GUID yields null instead of throwing.
			if (Guid.TryParse(sessionID, out parsedGuid)) {
				return _pingServer.eaa(parsedGuid);
			}

			return null;
		}

		/// <summary>
		/// Adds the hosts to alert.
		/// </summary>
		/// <param name="alertID">The alert identifier.</param>
		/// <param name="rawTargets">The targets.</param>
		public void AddHostsToAlert(int alertID, object rawTargets) {
			// rawTargets must be an enumerable of objects, otherwise the cast throws. Each item is
			// converted lazily as it is enumerated.
			IEnumerable<AlertTarget> targets = ((IEnumerable<object>) rawTargets).Cast<object>().
				Select(x => ConvertExpando<AlertTarget>(x));
			List<SessionHostAlertBinding> hostBindingsCopy = ReadConfigsLocked(c => c.SessionHostAlertBindings.ToList());
			// Targets already bound to this alert are skipped. The snapshot is taken once, so
			// duplicate targets within one call each get their own binding.
			foreach (AlertTarget target in targets.Where(x => !hostBindingsCopy.Any(y => y.SessionID == x.SessionId && y.HostID == x.HostId && y.AlertID == alertID))) {
				var binding =
					new SessionHostAlertBinding {
						AlertID = alertID,
						SessionID = target.SessionId,
						HostID = target.HostId,
					};
				// The binding is persisted before it is added in memory. The alert then starts at
				// once if the session and host are live.
				_storage.CopyResource(binding);
				ModifyConfigsLocked((c) => c.SessionHostAlertBindings.Add(binding));
				// Guid.Parse throws when the session ID of the target is not a GUID.
				ToolboxStream collector = _pingServer.eaa(Guid.Parse(target.SessionId));
				if (collector != null) {
					IHost host = collector.GetHost(target.HostId);
					if (host != null) {
						EnsureRunningAlertsForHost(collector, (EditorScope) host);
					}
				}
			}
		}
		/// <summary>
		/// Adds the host to alert.
		/// </summary>
		/// <param name="alertID">The alert identifier.</param>
		/// <param name="sessionID">The session identifier.</param>
		/// <param name="hostID">The host identifier.</param>
		public void AddHostToAlert(int alertID, string sessionID, int hostID) {
			SessionHostAlertBinding binding =
				ReadConfigsLocked(c => c.SessionHostAlertBindings.FirstOrDefault(b => { return b.AlertID == alertID && b.SessionID == sessionID && b.HostID == hostID; }));
			if (binding == null) {
				binding = new SessionHostAlertBinding {
					AlertID = alertID,
					SessionID = sessionID,
					HostID = hostID
				};
				_storage.CopyResource(binding);
				ModifyConfigsLocked((c) => c.SessionHostAlertBindings.Add(binding));
				ToolboxStream collector = _pingServer.eaa(Guid.Parse(sessionID));
				if (collector != null) {
					IHost host = collector.GetHost(hostID);
					if (host != null) {
						EnsureRunningAlertsForHost(collector, (EditorScope) host);
					}
				}
			}
		}
		/// <summary>
		/// Removes the hosts from alert.
		/// </summary>
		/// <param name="alertID">The alert identifier.</param>
		/// <param name="rawTargets">The raw targets.</param>
		public void RemoveHostsFromAlert(int alertID, object rawTargets) {
			IEnumerable<AlertTarget> targets = ((IEnumerable<object>) rawTargets).Cast<object>().Select(x => ConvertExpando<AlertTarget>(x));
			// The filter is materialized with ToList inside the read lock. Each target is
			// converted again for every binding it is compared with.
			List<SessionHostAlertBinding> allBindingsNeedingRemoved =
				ReadConfigsLocked(
					c =>

						c.SessionHostAlertBindings.Where(x => alertID == x.AlertID
															  && targets.Any(
																  y =>
																	  y.SessionId == x.SessionID &&
																	  y.HostId == x.HostID)).ToList());
			// For each binding: delete it from storage, drop it from memory, then stop any running
			// instance on that host.
			foreach (SessionHostAlertBinding binding in allBindingsNeedingRemoved) {
				_storage.CloseTextFile(binding.ID.ToString());
				ModifyConfigsLocked((c) => c.SessionHostAlertBindings.Remove(binding));
				IHost host = GetHostByID(binding.SessionID, binding.HostID);
				if (host != null) {
					List<Alert> runningAlerts = ReadConfigsLocked(
						(a, running) => { return running.Where(r => r.AlertID == alertID && r.Host == host).ToList(); });
					foreach (Alert alert in runningAlerts) {
						alert.Stop();
						ModifyConfigsLocked((a, running) => running.Remove(alert));
					}
				}
			}
		}

		/// <summary>
		/// Removes the host from alert.
		/// </summary>
		/// <param name="alertID">The alert identifier.</param>
		/// <param name="sessionID">The session identifier.</param>
		/// <param name="hostID">The host identifier.</param>
		public void RemoveHostFromAlert(int alertID, string sessionID, int hostID) {
			SessionHostAlertBinding binding =
				ReadConfigsLocked(
					c => c.SessionHostAlertBindings.FirstOrDefault(b => b.AlertID == alertID && b.SessionID == sessionID && b.HostID == hostID));
			if (binding != null) {
				_storage.CloseTextFile(binding.ID.ToString());
				ModifyConfigsLocked((c) => c.SessionHostAlertBindings.Remove(binding));
				IHost host = GetHostByID(binding.SessionID, binding.HostID);
				if (host != null) {
					List<Alert> runningAlerts = ReadConfigsLocked((config, running) => running.Where(a => a.Host == host && a.AlertID == alertID).ToList());
					foreach (var alert in runningAlerts) {
						alert.Stop();
						ModifyConfigsLocked((a, running) => { running.Remove(alert); });
					}
				}
			}
		}
		/// <summary>
		/// Finishes the alert.
		/// </summary>
		/// <param name="alert">The alert.</param>
		/// <param name="rawTargets">The targets.</param>
		public void FinishAlert(Alert alert, object rawTargets) {
			// The flag is shared state and is not reset if an exception occurs before the last
			// line.
			_addingNewAlertFlag = true;
			AlertComponentConfigBundle bundle = alert.GetComponentConfigBundle();
			UpsertAlertComponentConfigBundle(bundle);
			// The bundle carries the assigned ID after the upsert, so the ID is copied back to the
			// caller's alert.
			alert.AlertID = bundle.AlertConfig.ID;
			if (rawTargets != null) {
				var targets = ((IEnumerable<object>) rawTargets).Cast<object>().Select(o => ConvertExpando<AlertTarget>(o));
				if (targets.Any()) {
					// The original raw targets are passed on, so they are converted again inside
					// AddHostsToAlert.
					AddHostsToAlert(bundle.AlertConfig.ID, rawTargets);
				}
			}

			_addingNewAlertFlag = false;
		}
		/// <summary>
		/// Saves the alert configs.
		/// </summary>
		/// <param name="configBundles">The configuration bundles.</param>
		public void SaveAlertConfigs(IEnumerable<AlertComponentConfigBundle> configBundles) {
			foreach (AlertComponentConfigBundle bundle in configBundles) {
				UpsertAlertComponentConfigBundle(bundle);
			}
		}

		/// <summary>
		/// Gets the host by identifier.
		/// </summary>
		/// <param name="sessionID">The session identifier.</param>
		/// <param name="hostID">The host identifier.</param>
		/// <returns></returns>
		public IHost GetHostByID(string sessionID, int hostID) {
			// Guid.Parse throws on a session ID that is not a GUID. A session with no live
			// collector returns null.
			ToolboxStream collector = _pingServer.eaa(Guid.Parse(sessionID));
			if (collector != null) {
				return collector.GetHost(hostID);
			}

			return null;
		}

		/// <summary>
		/// Gets the action configuration by identifier.
		/// </summary>
		/// <param name="configID">The configuration identifier.</param>
		/// <returns></returns>
		public AlertActionConfig GetActionConfigByID(int configID) {
			return ReadConfigsLocked(config => config.ActionsConfigs.FirstOrDefault(c => c.ID == configID));
		}

		/// <summary>
		/// Gets the alert by identifier.
		/// </summary>
		/// <param name="id">The identifier.</param>
		/// <returns></returns>
		public Alert GetAlertByID(int id) {
			// Builds a fresh, unstarted alert from the stored config on every call. A missing ID
			// throws AlertException and also starts the stale-binding cleanup.
			Alert alert = CreateAlertFromConfig(id, null, null, false);
			return alert;
		}

		/// <summary>
		/// Deletes the action.
		/// </summary>
		/// <param name="actionID">The action identifier.</param>
		public void DeleteAction(int actionID) {
			List<AlertConfig> considerAlerts =
				ReadConfigsLocked(config => config.AlertConfigs.Where(a => a.ActionIDs.Contains(actionID)).ToList());
			foreach (var config in considerAlerts) {
				List<Alert> runningAlerts = ReadConfigsLocked((a, running) => running.Where(r => r.AlertID == config.ID).ToList()
				);
				foreach (Alert a in runningAlerts) {
					// Running alerts drop the deleted action at once, without being restarted.
					a.Actions.RemoveAll(action => action.ConfigID == actionID);
				}
				// Changes the shared config object outside the lock, then persists it.
				config.ActionIDs.Remove(actionID);
				_storage.EnableFunction(config);
			}

			ModifyConfigsLocked(c => c.ActionsConfigs.RemoveAll(a => a.ID == actionID));
			_storage.LoadToolbox(actionID.ToString());
		}

		/// <summary>
		/// Deletes the alert by identifier.
		/// </summary>
		/// <param name="id">The identifier.</param>
		public void DeleteAlertByID(int id) {
			AlertConfig config = ReadConfigsLocked(c => c.AlertConfigs.FirstOrDefault(a => a.ID == id));
			// Every running instance is stopped and removed before the config itself is deleted.
			if (config != null) {
				List<Alert> runningAlerts =
					ReadConfigsLocked((c, running) => running.Where(a => a.AlertID == id).ToList());
				foreach (Alert alert in runningAlerts) {
					alert.Stop();
					ModifyConfigsLocked((c, running) => running.Remove(alert));
				}

				ModifyConfigsLocked(c => c.AlertConfigs.Remove(config));
				_storage.BatchBuildMenuItem(id.ToString());
			}

			// Only the first mask binding for the alert is removed.
			HostMaskAlertBinding maskConfig = ReadConfigsLocked(c => c.HostMaskAlertBindings.FirstOrDefault(x => x.AlertID == id));

			if (maskConfig != null) {
				ModifyConfigsLocked(c => c.HostMaskAlertBindings.Remove(maskConfig));
				_storage.DeployCommand(maskConfig.ID.ToString());
			}
		}

		/// <summary>
		/// Determines whether [is target host] [the specified session identifier].
		/// </summary>
		/// <param name="sessionID">The session identifier.</param>
		/// <param name="hostID">The host identifier.</param>
		/// <returns></returns>
		public bool IsTargetHost(string sessionID, int hostID) {
			// Throws NullReferenceException if the session is unknown or has no target host.
			EditorScope host = GetCollectorBySessionID(sessionID).TargetHost;
			return host.HostID == hostID;
		}

		/// <summary>
		/// Gets the alerts for targets.
		/// </summary>
		/// <param name="rawTargets">The targets.</param>
		/// <returns></returns>
		public IEnumerable<AlertConfigWithTargetInfo> GetAlertsForTargets(object rawTargets) {
			IEnumerable<AlertTarget> targets = ((IEnumerable<object>) rawTargets).Cast<object>().Select(o => ConvertExpando<AlertTarget>(o));
			var alertIDsToAttempt = new Dictionary<AlertConfig, AlertConfigWithTargetInfo>();
			List<Alert> runningAlerts = ReadConfigsLocked((c, running) => running.ToList());
			foreach (AlertTarget target in targets) {
				var removeBindings = new List<int>();
				IHost host = GetHostByID(target.SessionId, target.HostId);
				// Based on running alerts rather than stored bindings, so an alert counts once per
				// running host it matches.
				IEnumerable<Alert> bindings =
					runningAlerts.Where(
						x => x.Collector.SessionID == target.SessionId && x.Host.HostID == target.HostId);

				foreach (Alert binding in bindings) {
					AlertConfig config = ReadConfigsLocked(c => c.AlertConfigs.FirstOrDefault(a => a.ID == binding.AlertID));
					// A running alert without a config has its session binding removed for this
					// target.
					if (config == null) {
						removeBindings.Add(binding.AlertID);
					} else if (alertIDsToAttempt.ContainsKey(config)) {
						// Targets counts how many of the given targets currently run this alert.
						alertIDsToAttempt[config].Targets++;
					} else {
						var withInfo = new AlertConfigWithTargetInfo {
							Config = config,
							Targets = 1
						};
						alertIDsToAttempt.Add(config, withInfo);
					}
				}

				foreach (int alertId in removeBindings) {
					RemoveHostFromAlert(alertId, target.SessionId, target.HostId);
				}
			}

			return alertIDsToAttempt.Select(x => x.Value).ToList();
		}

		/// <summary>
		/// Gets the alert configs with target information.
		/// </summary>
		/// <param name="rawTargets">The raw targets.</param>
		/// <returns></returns>
		public IEnumerable<AlertConfigWithTargetInfo> GetAlertConfigsWithTargetInfo(object rawTargets) {
			IEnumerable<AlertTarget> targets = ((IEnumerable<object>) rawTargets).Cast<object>().Select(x => ConvertExpando<AlertTarget>(x));
			var alertsWithTargetInfo = new List<AlertConfigWithTargetInfo>();
			List<AlertConfig> alerts = ReadConfigsLocked(c => c.AlertConfigs.ToList());
			foreach (AlertConfig config in alerts) {
				List<SessionHostAlertBinding> bindings =
					ReadConfigsLocked(c => c.SessionHostAlertBindings.Where(x => x.AlertID == config.ID).ToList());
				List<HostMaskAlertBinding> masks =
					ReadConfigsLocked(c => c.HostMaskAlertBindings.Where(x => x.AlertID == config.ID).ToList());

				var info = new AlertConfigWithTargetInfo {
					Config = config,
					Targets = targets.Count(x => bindings.Any(y => y.SessionID == x.SessionId && y.HostID == x.HostId))
				};
				if (masks.Any()) {
					foreach (HostMaskAlertBinding mask in masks) {
						info.Masks.Add(mask);
					}
				}

				alertsWithTargetInfo.Add(info);
			}

			return alertsWithTargetInfo;
		}

		/// <summary>
		/// Gets the mask from mask identifier.
		/// </summary>
		/// <param name="maskId">The mask identifier.</param>
		/// <returns></returns>
		public string GetMaskFromMaskId(int maskId) {
			HostMaskAlertBinding mask = ReadConfigsLocked(c => c.HostMaskAlertBindings.FirstOrDefault(x => x.ID == maskId));
			return mask?.IPMask?.ToString() ?? string.Empty;
		}

		/// <summary>
		/// Adds the mask to alert.
		/// </summary>
		/// <param name="alertId">The alert identifier.</param>
		/// <param name="maskId">The mask identifier.</param>
		/// <param name="mask">The mask.</param>
		/// <returns></returns>
		public string AddMaskToAlert(int alertId, int maskId, string mask) {
			var result = string.Empty;
			bool maskWasNull = string.IsNullOrWhiteSpace(mask);
			HostMaskAlertBinding targetMask = null;
			// maskId 0 means a new mask. Any other ID must exist, because First throws when it is
			// absent.
			if (maskId != 0) {
				targetMask = ReadConfigsLocked(c => c.HostMaskAlertBindings.First(x => x.ID == maskId));
			}

			// A blank mask with an existing ID deletes that mask and stops every running instance
			// of the alert.
			if (targetMask != null && maskWasNull) // we are deleting
			{
				// If the mask is null we want to delete it, which this code block takes care of
				ModifyConfigsLocked(c => c.HostMaskAlertBindings.Remove(targetMask));
				_storage.DeployCommand(maskId.ToString());

				List<Alert> alertsToStop = ReadConfigsLocked((a, runningAlerts) => runningAlerts.Where(b => b.AlertID == alertId).ToList());
				foreach (Alert oldAlert in alertsToStop) {
					oldAlert.Stop();
					ModifyConfigsLocked((a, runningAlerts) => { runningAlerts.Remove(oldAlert); });
				}
			} else {
				StoreTable storeTable;
				// The mask text is parsed first. If parsing fails, nothing changes and the error
				// text is returned.
				if (StoreTable.IncreaseConfig(mask, out storeTable)) {
					if (targetMask == null) {
						targetMask = new HostMaskAlertBinding
						{
							AlertID = alertId
						};

						ModifyConfigsLocked(c => c.HostMaskAlertBindings.Add(targetMask));
					}

					// Creates or updates the mask, persists it, then stops every running instance
					// of the alert, including those started by session bindings.
					targetMask.IPMask = storeTable;
					_storage.RebuildControl(targetMask);
					List<Alert> alertsToStop = ReadConfigsLocked((a, runningAlerts) => runningAlerts.Where(v => v.AlertID == alertId).ToList());
					foreach (Alert oldAlert in alertsToStop) {
						oldAlert.Stop();
						ModifyConfigsLocked((a, runningAlerts) => { runningAlerts.Remove(oldAlert); });
					}
					ICollector[] sessions = _pingServer.dzw();
					// Restarts the alert on every session's target host. Hosts bound by session
					// that are not target hosts stay stopped until they are created again.
					foreach (ICollector session in sessions) {
						string sessionId = session.SessionID;
						ToolboxStream collector = GetCollectorBySessionID(sessionId);
						IHost host = session.TargetHost;

						EnsureRunningAlertsForHost(collector, (EditorScope) host);
					}
				} else {
					string invalidStoreTable = BuilderResolver.IncreaseConfig(79197);
					result = invalidStoreTable;
				}
			}

			// An empty result means success. Otherwise it holds the invalid-mask message.
			return result;
		}

		/// <summary>
		/// Gets the name of the alert action.
		/// </summary>
		/// <param name="alertActionTypeID">The alert action type identifier.</param>
		/// <returns></returns>
		public String GetAlertActionName(String alertActionTypeID) {
			// Throws KeyNotFoundException for a type ID that was never registered.
			return AlertActions[alertActionTypeID].Name;
		}

		/// <summary>
		/// Gets the alert log entries.
		/// </summary>
		/// <returns></returns>
		public IEnumerable<AlertLogEntry> GetAlertLogEntries() {
			return _storage.DisablePlugin().ToList();
		}

		/// <summary>
		/// Gets all alert configs for session.
		/// </summary>
		/// <param name="sessionId">The session identifier.</param>
		/// <returns></returns>
		public IEnumerable<ISessionAlertConfig> GetAllAlertConfigsForSession(string sessionId) {
			List<SessionHostAlertBinding> bindings =
				ReadConfigsLocked(c => c.SessionHostAlertBindings.Where(x => x.SessionID == sessionId).ToList());
			return bindings.Select(x => new SessionAlertConfig {
				AlertId = x.AlertID,
				HostId = x.HostID
			}).ToList();
		}
	}
}
