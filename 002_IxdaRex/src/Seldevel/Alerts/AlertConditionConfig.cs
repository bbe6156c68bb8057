/*
 * Serializable condition record. AlertCondition.GetConfig fills ConfigData with the condition's
 * serialized settings.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Seldevel.Alerts
{
    public class AlertConditionConfig
    {
        public int ID { get; set; }
        public string Name { get; set; } = String.Empty;

        public JObject ConfigData { get; set; }

        public string ConditionType { get; set; }
    }
}
