/*
 * Binds one condition and a list of actions to a host's trace events. Start starts the server-side
 * actions and the condition, registers the host with the collector and subscribes to that host's
 * TraceHop event; Stop undoes these steps. Each trace hop passes a latency and date to the
 * condition, compares its state before and after, and runs each action whose trigger matches,
 * raising events for it. GetConfig and GetComponentConfigBundle turn the live alert back into
 * ID-linked config records.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using IxdaRex;
using Seldevel.Model;
using MetaUI;

namespace Seldevel.Alerts {
	[MetaSettingOption(MemberInclusion.OptOut)]
	public class Alert {
		protected internal IAlertSystem alertSystem;

		HostEvents hostEvents;

		public string Name { get; set; } = string.Empty;
		public int AlertID { get; set; }

		public AlertCondition Condition {
			get { return _alertCondition; }
			// Setting the condition links it back to this alert, unless the value is null.
			set { _alertCondition = value; if (value != null) value.Alert = this;  }
		}
		AlertCondition _alertCondition;

		public List<AlertAction> Actions { get; set; }

		[MetaSettingIgnore]
		public EditorScope Host { get; private set; }

		[MetaSettingIgnore]
		public ToolboxStream Collector { get; private set; }

		public event StreamAttribute ClientAlertActionFired;
		public event StreamAttribute AlertActionFired;
		
		[MetaSettingIgnore]
		public bool Started { get; private set; }

		public AlertAction GetActionByID(int actionID) {
			return Actions.FirstOrDefault(a => a.ConfigID == actionID);
		}

		/// <summary>
		/// Linear scan for the first matching ConfigID, or -1 if none matches; for action IDs [5,
		/// 9], asking for 9 gives 1.
		/// </summary>
		public int GetActionIndexByID(int actionID) {
			for(int i = 0; i < Actions.Count; i++)
				if(Actions[i].ConfigID == actionID)
					return i;
			return -1;
		}

		/// <summary>
		/// Leaves Actions, Condition, Host and Collector unset.
		/// </summary>
		public Alert() {
		}

		public Alert(AlertSystem _alertSystem) {
			Actions = new List<AlertAction>();
			alertSystem = _alertSystem;
		}

		public Alert(AlertSystem _alertSystem, AlertConfig alertConfig, ToolboxStream collector, EditorScope host, AlertCondition condition, List<AlertAction> actions) {
			alertSystem = _alertSystem;

			AlertID = alertConfig.ID;
			Name = alertConfig.Name;
			Collector = collector;
			Host = host;
			// The condition must be non-null, because the next statement dereferences it.
			Condition = condition; Condition.Alert = this;
			Actions = actions;
			// Each action is linked back to this alert, as the condition is.
			foreach(var a in actions) a.Alert = this;
		}

		void HostEvents_TraceHop(ITraceEventArgs args) {
			// Passes the interface argument on as an EditorAttribute through an `as` cast.
			HostEvents_TraceHop(args as EditorAttribute);
		}
		
		void HostEvents_TraceHop(EditorAttribute traceEventArgs) {
			try {
				//measure the current state
				var lastState = Condition.CurrentConditionState;
				//update the condition
				Condition.NewSample(traceEventArgs.Latency, traceEventArgs.TraceDate);
				//measure the (possibly) new state
				var state = Condition.CurrentConditionState;
				var stateChanged = (state != lastState);
				// No action runs while the state before the sample is the default value, such as
				// on the first sample.
				if(lastState != default(FileDictionary)) {
					//alert on every applicable action
					foreach(var a in Actions) {
						bool preformAction = false;
						// Fail and Pass triggers fire on every sample in their state; Start and
						// End fire only on the sample where the state changes into it; Always
						// fires on every sample.
						if(a.StateTrigger == ConditionStateTrigger.EachTimeAlertConditionsFail) {
							if(state == FileDictionary.timerPosition)
								preformAction = true;
						} else if(a.StateTrigger == ConditionStateTrigger.EachTimeAlertConditionsPass) {
							if(state == FileDictionary.categoryInstance)
								preformAction = true;
						} else if(a.StateTrigger == ConditionStateTrigger.WhenAlertConditionsStart) {
							if(stateChanged && state == FileDictionary.timerPosition)
								preformAction = true;
						} else if(a.StateTrigger == ConditionStateTrigger.WhenAlertConditionsEnd) {
							if(stateChanged && state == FileDictionary.categoryInstance)
								preformAction = true;
						} else if(a.StateTrigger == ConditionStateTrigger.AlwaysNotifyAction) {
							preformAction = true;
						}
						if(preformAction) {
							// Client-side actions get only the stub call plus
							// ClientAlertActionFired; server-side actions run PerformAction. Both
							// then raise AlertActionFired.
							if(a.ClientSide) {
								a.StubPerformAction(state, stateChanged, traceEventArgs);
								ClientAlertActionFired(this, a, Condition, state, stateChanged, traceEventArgs);
							} else {
								a.PerformAction(state, stateChanged, traceEventArgs);
							}
							AlertActionFired(this, a, Condition, state, stateChanged, traceEventArgs);
						}
					}
				}
			} catch(Exception exc) {
				// The exception is swallowed only when Host is set and the collector's
				// IncreaseConfig call with the message returns true; otherwise it is rethrown.
				if(Host != null) {
					if(Collector?.IncreaseConfig($"Previously occurring exception for Alert {Name} on Target {Host.FullDisplayName}: {exc.Message}") == true)
						return;
				}
				throw;
			}
		}
		
		public void Start() {
			// A second Start throws. This requires Collector, Host and Condition to be set, as the
			// full constructor does.
			if(Started) throw new Exception("Alert already started");
			Started = true;

			foreach(var a in Actions) if(a.ClientSide == false) a.Start();
			Condition.Start();
			Collector.IncreaseConfig(Host.HostID, true);
			// The host events object is kept so that Stop can unsubscribe from the same instance.
			hostEvents = (HostEvents)Collector.GetHostEvents(Host.HostID);
			hostEvents.TraceHop += HostEvents_TraceHop;
		}
		
		public void Stop() {
			// Mirrors Start, but stops the condition after the collector call rather than before.
			if(!Started) throw new Exception("Alert already stopped");
			Started = false;
			foreach(var a in Actions) if(a.ClientSide == false) a.Stop();
			Collector.IncreaseConfig(Host.HostID, false);
			Condition.Stop();
			hostEvents.TraceHop -= HostEvents_TraceHop;
		}
		
		public AlertConfig GetConfig() {
			var cfg = new AlertConfig();
			cfg.ID = AlertID;
			// A null Name is saved as empty.
			cfg.Name = Name ?? string.Empty;
			cfg.ConditionID = Condition.ConfigID;
			cfg.ActionIDs.AddRange(Actions.Select(a => a.ConfigID));
			return cfg;
		}

		public AlertComponentConfigBundle GetComponentConfigBundle() {
			// The action configs keep the order of Actions.
			var bundle = new AlertComponentConfigBundle {
				AlertConfig = GetConfig(),
				ConditionConfig = Condition.GetConfig(),
				ActionConfigs  = Actions.Select(a => a.GetConfig()).ToList()
			};
			return bundle;
		}
	}

	[Serializable]
	public class AlertException : Exception {
		public AlertException() { }
		public AlertException(string message) : base(message) { }
		public AlertException(string message, Exception inner) : base(message, inner) { }
	}

	/// <summary>
	/// Describes one action type; Constructor yields a new AlertAction.
	/// </summary>
	public class AlertActionType {
		public string ID;
		public string Name;
		public string Path;
		public JObject Package;
		public Func<AlertAction> Constructor;
		public string EditorIncludeFilename;
		public string MetaIncludeFilename;
		public string ClientJSFilename;
	}

	/// <summary>
	/// Describes one condition type; Constructor yields a new AlertCondition.
	/// </summary>
	public class AlertConditionType {
		public string ID;
		public string Name;
		public string Path;
		public JObject Package;
		public Func<AlertCondition> Constructor;
		public string EditorIncludeFilename;
		public string MetaIncludeFilename;
		public string ClientJSFilename;
	}

}
