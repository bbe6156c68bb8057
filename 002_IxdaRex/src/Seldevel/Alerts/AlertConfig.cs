/*
 * Stored alert definition that links one condition config by ID and any number of action configs
 * by ID.
 */
using System;
using System.Collections.Generic;

namespace Seldevel.Alerts
{
    public class AlertConfig
    {
        public int ID { get; set; }
        public string Name { get; set; } = String.Empty;

        public int ConditionID { get; set; }

        public List<int> ActionIDs { get; set; } = new List<int>();
    }
}
