/*
 * Base class for alert actions: it holds the context an action runs in, loads its identity from a
 * stored configuration, and renders message templates. Init copies the services, config fields,
 * collector and host, then hands the config to LoadFromConfig for subclass settings. Start and
 * Stop toggle Started around the subclass hooks PerformStart and PerformStop, and throw when
 * called out of order. GetConfig turns the current settings back into a config object, and the
 * RenderTemplate methods compile Mustache templates against a data source built from this action's
 * context.
 */
using System;
using System.Dynamic;
using Mustache;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Settings;

namespace Seldevel.Alerts
{
    public abstract class AlertAction : SettingsBase
    {
        /// <summary>
        /// The base never assigns this, so it stays false unless a subclass sets or overrides it.
        /// </summary>
        public virtual bool ClientSide { get; protected set; }


        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Init replaces this default with the trigger stored in the config.
        /// </summary>
        public ConditionStateTrigger StateTrigger { get; set; } = ConditionStateTrigger.WhenAlertConditionsStart;


        #region Context properties

        /// <summary>
        /// These four context properties are hidden from settings UI metadata and are filled by
        /// Init rather than by the user.
        /// </summary>
        [MetaUI.MetaSettingIgnore]
        public Alert Alert { get; set; }

        [MetaUI.MetaSettingIgnore]
        public IPingServer PingServer { get; set; }

        [MetaUI.MetaSettingIgnore]
        public IAlertSystem AlertSystem { get; set; }

        [MetaUI.MetaSettingIgnore]
        public ILicenseService LicenseService { get; set; }

        public abstract string TypeID { get; }
        public abstract string TypeName { get; }

        public int ConfigID { get; set; }
        public string ActionType { get; set; }
        public ICollector Collector { get; set; }
        public IHost Host { get; set; }

        #endregion

        #region Events

        /// <summary>
        /// Only TriggerContextException can raise this, and with no subscriber the exception is
        /// discarded.
        /// </summary>
        public event Action<Exception> ContextException;

        protected void TriggerContextException(Exception ex)
        {
            ContextException?.Invoke(ex);
        }

        #endregion


        /// <summary>
        /// Subclasses fill this in when they perform; PlaySound, for example, names the sound file
        /// it is playing.
        /// </summary>
        public string LastPerformResultDescription { get; protected set; }

        ///<summary>Returns true if Start() has been called but not yet Stop()</summary>
        public bool Started { get; private set; }


        protected AlertAction() { }

        ///<summary>Can also return the type name if Name has not been set</summary>
        public override string ToString()
        {
            // Without an Alert, an empty Name falls back to the raw ActionType. With an Alert,
            // AlertSystem supplies the display name instead, so AlertSystem must be non-null in
            // that case.
            return Alert == null
                ? (string.IsNullOrEmpty(Name)
                    ? ActionType : Name)
                : (string.IsNullOrEmpty(Name)
                    ? AlertSystem.GetAlertActionName(ActionType)
                    : Name);
        }

        /// <summary>
        /// Initializes this AlertAction.
        /// </summary>
        /// <param name="pingServer">Current IPingServer</param>
        /// <param name="licenseService">Current ILicenseService</param>
        /// <param name="alertSystem">Current IAlertSystem</param>
        /// <param name="alert">Alert containing this AlertAction</param>
        /// <param name="config">AlertActionConfig to initialize this class with</param>
        ///<param name="collector">Ping results collector</param>
        /// <param name="host">Target host being pinged by collector parameter</param>
        public void Init(IPingServer pingServer, ILicenseService licenseService, IAlertSystem alertSystem, Alert alert, AlertActionConfig config, IxdaRex.ToolboxStream collector, IHost host)
        {
            this.PingServer = pingServer;
            this.LicenseService = licenseService;
            this.AlertSystem = alertSystem;

            // The config must be non-null, since its fields are read directly here.
            ConfigID = config.ID;
            Name = config.Name;
            ActionType = config.ActionType;
            StateTrigger = config.StateTrigger;

            Alert = alert;
            Collector = collector;
            Host = host;

            // Called last, so an overriding subclass can rely on every context property already
            // being set.
            LoadFromConfig(config);
        }

        ///<summary>
        ///Tests this alert
        ///</summary>
        ///<param name="alert">Alert containing this AlertAction</param>
        ///<param name="collector">Collector that has ping history</param>
        ///<param name="host">Host ping hsitory is for</param>
        ///<returns>Sent message (for use by custom alert action only); otherwise null</returns>
        public virtual string TestAlert(Alert alert, ICollector collector,  IHost host)
        {
            // Replaces any context from Init, and the new values stay in place after the test.
            Alert = alert;
            Collector = collector;
            Host = host;

            return PerformTestAlert();
        }

        ///<summary>
        ///Performs a test alert.
        ///</summary>
        public abstract string PerformTestAlert();

        protected virtual void LoadFromConfig(AlertActionConfig config) { }

        public void Start()
        {
            // Started is set before PerformStart runs. If PerformStart throws, the action still
            // counts as started, and Stop must be called before Start will succeed again.
            if(Started)
                throw new Exception("ALERT ACTION HAS ALREADY BEEN STARTED.  CALL STOP BEFORE CALLING START AGAIN.");
            Started = true;
            PerformStart();
        }

        protected abstract void PerformStart();

        public void Stop()
        {
            if(!Started)
                throw new Exception("ALERT ACTION IS NOT CURRENTLY STARTED.  CALLING STOP MORE THAN ONCE COULD CAUSE INCONSISTENT NOTIFICATIONS");
            // Cleared before PerformStop runs, so a throwing PerformStop still leaves the action
            // stopped.
            Started = false;
            PerformStop();
        }

        protected abstract void PerformStop();

        public virtual AlertActionConfig GetConfig()
        {
            // The current settings become ConfigData, and a null Name is saved as an empty string.
            JObject serializedAlert = SerializeAsJObject();
            return new AlertActionConfig
            {
                ID = ConfigID,
                Name = Name ?? string.Empty,
                ActionType = ActionType,
                ConfigData = serializedAlert,
                StateTrigger = StateTrigger
            };
        }

        ///<summary>
        ///Perform an alert action action.
        ///<para>This is not abstract so custom types only have to implement this if they need it.</para>
        ///</summary>
        public virtual void StubPerformAction(IxdaRex.FileDictionary state, bool didChange, ITraceEventArgs traceEventArgs) { }

        public abstract void PerformAction(IxdaRex.FileDictionary state, bool didChange, ITraceEventArgs traceEventArgs);
        

        protected static string GetAttachmentFilename(ICollector collector, string attachmentType)
        {
            // Any attachmentType other than Image, HTML, Text or CSV yields an empty string, and
            // the comparison is case-sensitive.
            string filename = string.Empty;

            if(attachmentType == "Image")
            {
                // For host web01 this gives web01_graph_, then the 14-digit stamp, then .png.
                // Because hh is a 12-hour hour with no AM/PM marker, times twelve hours apart
                // produce the same stamp.
                filename = string.Format("{0}_graph_{1}.png", collector.TargetHost.PreferredName, DateTime.Now.ToString("yyyyMMddhhmmss"));
            }
            else if(attachmentType == "HTML" || attachmentType == "Text" || attachmentType == "CSV")
            {
                // For CSV and host web01 this gives TraceAttachment.CSV.web01. followed by the
                // stamp, with no extension added.
                filename = string.Format("TraceAttachment.{0}.{1}.{2}", attachmentType, collector.TargetHost.PreferredName, DateTime.Now.ToString("yyyyMMddhhmmss"));
            }

            return filename;
        }

        #region Template Rendering

        protected AlertTemplateDataSource CreateDefaultTemplateDataSource()
        {
            // AlertName falls back to empty when no Alert is set, so templates can render before
            // Init.
            return new AlertTemplateDataSource
            {
                AlertAction = this,
                AlertName = Alert?.Name ?? string.Empty,
                Collector = Collector,
                Host = Host
            };
        }

        public string RenderTemplate(string template, AlertTemplateDataSource dataSource = null, Mustache.FormatCompiler formatCompiler = null, bool RemoveNewlines = false)
        {
            // Defaults are built on every call, and a supplied compiler has its RemoveNewLines
            // overwritten by the argument.
            dataSource = dataSource ?? CreateDefaultTemplateDataSource();

            formatCompiler = formatCompiler ?? new Mustache.FormatCompiler();

            formatCompiler.RemoveNewLines = RemoveNewlines;

            // The template is recompiled on every call, with nothing cached.
            Generator compiledTemplateGenerator = formatCompiler.Compile(template);
            string message = compiledTemplateGenerator.Render(dataSource);
            return message;
        }

        public string RenderTemplateFilePath(string template, AlertTemplateDataSource dataSource = null, Mustache.FormatCompiler formatCompiler = null)
        {
            dataSource = dataSource ?? CreateDefaultTemplateDataSource();
            formatCompiler = formatCompiler ?? new Mustache.FormatCompiler();

            Generator compiledTemplateGenerator = formatCompiler.Compile(template);
            // Each found key's value is converted to a string and passed through
            // IxdaRex.ActivatorStream.IncreaseConfig before insertion. Unlike RenderTemplate, this
            // leaves the compiler's RemoveNewLines setting untouched.
            compiledTemplateGenerator.KeyFound += delegate(object s, KeyFoundEventArgs e)
            { e.Substitute = IxdaRex.ActivatorStream.IncreaseConfig(e.Substitute.ToString()); };
            string message = compiledTemplateGenerator.Render(dataSource);
            return message;
        }

        #endregion
    }
}
