/*
 * Holds in-memory lists of alert, condition and action configs, along with the session and
 * host-mask bindings of alerts. UpsertComponentConfigBundle merges one alert bundle into these
 * lists, matching entries by ID.
 */
using System.Collections.Generic;
using System.Linq;

namespace Seldevel.Alerts
{
    public class AlertConfigCollections
    {
        public List<SessionHostAlertBinding> SessionHostAlertBindings { get; private set; } = new List<SessionHostAlertBinding>();

        public List<HostMaskAlertBinding> HostMaskAlertBindings { get; private set; } = new List<HostMaskAlertBinding>();
        public List<AlertConfig> AlertConfigs { get; private set; } = new List<AlertConfig>();
        public List<AlertConditionConfig> ConditionConfigs { get; private set; } = new List<AlertConditionConfig>();
        public List<AlertActionConfig> ActionsConfigs { get; private set; } = new List<AlertActionConfig>();


        /// <summary>
        /// The bundle's AlertConfig and ConditionConfig must be non-null. A replaced alert keeps
        /// its list position, while the condition and the actions are removed by ID and re-added at
        /// the end. Any action that the alert had before but the bundle lacks stays in
        /// ActionsConfigs.
        /// </summary>
        public void UpsertComponentConfigBundle(AlertComponentConfigBundle configBundle)
        {
            var alert = AlertConfigs.FirstOrDefault(a => a.ID == configBundle.AlertConfig.ID);
            if (alert != null)
            {
                int index = AlertConfigs.IndexOf(alert);
                AlertConfigs.RemoveAt(index);
                AlertConfigs.Insert(index, configBundle.AlertConfig);
            }
            else
            {
                AlertConfigs.Add(configBundle.AlertConfig);
            }

            ConditionConfigs.RemoveAll(a => a.ID == configBundle.ConditionConfig.ID);
            ActionsConfigs.RemoveAll(a => configBundle.ActionConfigs.Any(c => c.ID == a.ID));

            ConditionConfigs.Add(configBundle.ConditionConfig);
            ActionsConfigs.AddRange(configBundle.ActionConfigs);
        }
    }
}
