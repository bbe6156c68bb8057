/*
 * Hands each alert-action lifecycle step to a script run by one ScriptEngine, which the
 * constructor creates. Before each call, PerformAction, PerformTestAlert, PerformStart and
 * PerformStop bind the same eight globals: the name, collector, host, alert, ping server, alert
 * system, a template-rendering function and the action itself. Each then invokes the script
 * function whose name is held in Strings. PerformAction, PerformStart and PerformStop route
 * exceptions to TriggerContextException, while PerformTestAlert lets them reach its caller.
 */
using Seldevel.Settings;
using Seldevel.Model;
using MetaUI;
using System.Dynamic;
using IxdaRex;
using Seldevel.Common;
using System;

namespace Seldevel.Alerts.Actions
{
	public class ScriptedAlertAction : AlertAction
	{
		public ScriptedAlertAction () : base()
		{
			Type[] consoleTypes = new Type[] { typeof (ScriptConsole) };
			// One engine is created per action instance and reused by all four lifecycle methods.
			Engine = new ScriptEngine (null, consoleTypes, false);
		}

		/// <summary>
		/// A dynamic object, so the script's settings need no fixed set of properties.
		/// </summary>
		[Setting]
		public ExpandoObject Settings { get; set; }

		/// <summary>
		/// Kept out of the meta settings UI, since it holds the running engine rather than a
		/// configured value.
		/// </summary>
		[MetaUI.MetaSettingIgnore]
		public ScriptEngine Engine { get; private set; }

		public override string TypeID {
			get {
				return Strings.AlertActionScriptedTypeID;
			}
		}

		public override string TypeName {
			get {
				return Strings.AlertActionScriptedTypeName;
			}
		}

		public override void PerformAction (FileDictionary state, bool didChange, ITraceEventArgs traceEventArgs)
		{
					try {
						// The globals are bound again before each invocation, so the script sees
						// the current Collector, Host and Alert values.
						Engine.SetValue (Strings.ScriptNameVariable, Name);
						Engine.SetValue (Strings.ScriptCollectorVariable, Collector);
						Engine.SetValue (Strings.ScriptHostVariable, Host);
						Engine.SetValue (Strings.ScriptAlertVariable, Alert);
						Engine.SetValue (Strings.ScriptPingServerVariable, PingServer);
						Engine.SetValue (Strings.ScriptAlertSystemVariable, AlertSystem);
						// Gives the script RenderTemplate as a one-argument string function, bound
						// to this action.
						Engine.SetValue (Strings.ScriptRenderTemplateFunction, new Func<string,string> (template => this.RenderTemplate (template)));
						Engine.SetValue (Strings.ScriptActionVariable, this);
						// The script function receives the state, the change flag and the trace
						// event arguments, in that order.
						Engine.Invoke (Strings.ScriptPerformActionFunction, new object[] { state, didChange, traceEventArgs });
					} catch (Exception e) {
						TriggerContextException (e);
					}
	}
		
		public override string PerformTestAlert ()
		{
			Engine.SetValue (Strings.ScriptNameVariable, Name);
			Engine.SetValue (Strings.ScriptCollectorVariable, Collector);
			Engine.SetValue (Strings.ScriptHostVariable, Host);
			Engine.SetValue (Strings.ScriptAlertVariable, Alert);
			Engine.SetValue (Strings.ScriptPingServerVariable, PingServer);
			Engine.SetValue (Strings.ScriptAlertSystemVariable, AlertSystem);
			Engine.SetValue (Strings.ScriptRenderTemplateFunction, new Func<string,string> (template => this.RenderTemplate (template)));
			Engine.SetValue (Strings.ScriptActionVariable, this);
			// No catch here, so script exceptions reach the caller; the script's return value
			// becomes the result through ToString.
			return Engine.Invoke (Strings.ScriptTestAlertFunction, new object[] { Alert, Collector, Host }).ToString ();
		}
		
		override protected void PerformStart ()
		{
					try {
						Engine.SetValue (Strings.ScriptNameVariable, Name);
						Engine.SetValue (Strings.ScriptCollectorVariable, Collector);
						Engine.SetValue (Strings.ScriptHostVariable, Host);
						Engine.SetValue (Strings.ScriptAlertVariable, Alert);
						Engine.SetValue (Strings.ScriptPingServerVariable, PingServer);
						Engine.SetValue (Strings.ScriptAlertSystemVariable, AlertSystem);
						Engine.SetValue (Strings.ScriptRenderTemplateFunction, new Func<string,string> (template => this.RenderTemplate (template)));
						Engine.SetValue (Strings.ScriptActionVariable, this);
						// The start function gets no arguments and reads its context from the
						// globals bound above.
						var ctx = Engine.Invoke (Strings.ScriptStartFunction, new object[0]);
					} catch (Exception e) {
						TriggerContextException (e);
					}
		}

		override protected void PerformStop ()
		{
					try {
						Engine.SetValue (Strings.ScriptNameVariable, Name);
						Engine.SetValue (Strings.ScriptCollectorVariable, Collector);
						Engine.SetValue (Strings.ScriptHostVariable, Host);
						Engine.SetValue (Strings.ScriptAlertVariable, Alert);
						Engine.SetValue (Strings.ScriptPingServerVariable, PingServer);
						Engine.SetValue (Strings.ScriptAlertSystemVariable, AlertSystem);
						Engine.SetValue (Strings.ScriptRenderTemplateFunction, new Func<string,string> (template => this.RenderTemplate (template)));
						Engine.SetValue (Strings.ScriptActionVariable, this);
						// The stop function likewise gets no arguments and relies on the freshly
						// bound globals.
						var ctx = Engine.Invoke (Strings.ScriptStopFunction, new object[0]);
					} catch (Exception e) {
						TriggerContextException (e);
					}
		}
	}
}
