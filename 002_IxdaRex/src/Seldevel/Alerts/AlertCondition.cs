/*
 * Base class for alert conditions that judge incoming samples. Init copies the identity fields
 * from an AlertConditionConfig, stores the alert, collector and host, and then runs the
 * LoadFromConfig hook. Start and Stop guard a Started flag around the subclass's PerformStart and
 * PerformStop. GetConfig turns the current settings back into a config record.
 */
using System;
using Seldevel.Settings;
using Newtonsoft.Json.Linq;

namespace Seldevel.Alerts
{
    public abstract class AlertCondition : SettingsBase
	{
		public string Name { get; set; } = String.Empty;
		public string ConditionType { get; set; } = String.Empty;
		public int ConfigID { get; set; }

		/// <summary>
		/// Ignored by the JSON/settings serializer.
		/// </summary>
		[MetaUI.MetaSettingIgnore]
		public Alert Alert { get; set; }
		public abstract string TypeID { get; }
		public abstract string TypeName { get; }

		public IxdaRex.ToolboxStream Collector { get; private set; }
		public IxdaRex.EditorScope Host { get; private set; }
		public bool Started { get; private set; }
		protected string Data;
        [MetaUI.MetaSettingIgnore]
        public IxdaRex.FileDictionary CurrentConditionState { get; set; }

		protected AlertCondition()
		{
		}

		/// <summary>
		/// Call this before Start, because Start throws unless Alert is set. LoadFromConfig runs
		/// last, so overrides already have Collector and Host.
		/// </summary>
		public void Init(Alert alert, AlertConditionConfig config, IxdaRex.ToolboxStream collector, IxdaRex.EditorScope host)
		{
			this.ConfigID = config.ID;
			this.Name = config.Name;
            this.ConditionType = config.ConditionType;

			this.Alert = alert;
			this.Collector = collector;
			this.Host = host;
			this.LoadFromConfig(config);
		}

		protected virtual void LoadFromConfig(AlertConditionConfig config)
		{
		}

		protected abstract void PerformStart();

		protected abstract void PerformStop();

		public void Start()
		{
			if (this.Started)
			{
				throw new Exception(IxdaRex.BuilderResolver.IncreaseConfig(80715));
			}
			if (this.Alert == null)
			{
				throw new Exception(IxdaRex.BuilderResolver.IncreaseConfig(80784));
			}

			// Started is set before PerformStart runs. If PerformStart throws, the condition still
			// counts as started, and a second Start call throws.
			this.Started = true;
			this.PerformStart();
		}

		public void Stop()
		{
			if (!this.Started)
			{
				throw new Exception(IxdaRex.BuilderResolver.IncreaseConfig(80885));
			}
			this.Started = false;
			this.PerformStop();
		}

		public virtual AlertConditionConfig GetConfig()
		{
			// ConfigData is built by serializing this object's settings, so members marked
			// MetaSettingIgnore, such as Alert, are left out.
			JObject configJson = this.SerializeAsJObject();

			return new AlertConditionConfig
			{
				ID = this.ConfigID,
				Name = this.Name ?? string.Empty,
				ConditionType = this.ConditionType,
				ConfigData = configJson
			};
		}

		public virtual void NewSample(float sample, DateTime timestamp)
		{
		}
	}
}
