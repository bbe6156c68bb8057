/*
 * Stored action definition: an ID, a name, an action type string, JSON settings in ConfigData and
 * a ConditionStateTrigger value.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Seldevel.Alerts
{
    public class AlertActionConfig
    {
        public int ID { get; set; }
        public string Name { get; set; } = String.Empty;

        public JObject ConfigData { get; set; }

        public string ActionType { get; set; }

        public ConditionStateTrigger StateTrigger { get; set; }
    }
}
