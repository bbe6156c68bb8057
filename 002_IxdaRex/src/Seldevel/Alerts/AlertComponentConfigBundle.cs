/*
 * Groups one alert with its condition and action configs so UpsertComponentConfigBundle can store
 * them together.
 */
using System.Collections.Generic;

namespace Seldevel.Alerts
{
    public class AlertComponentConfigBundle
    {
        public AlertConfig AlertConfig { get; set; }

        public AlertConditionConfig ConditionConfig { get; set; }

        public List<AlertActionConfig> ActionConfigs { get; set; } = new List<AlertActionConfig>();
    }
}
