using System;

namespace Seldevel.Alerts
{
    /// <summary>
    /// One record of an alert action run for a condition state on a session host.
    /// </summary>
    [Remoting.ConstructClass(Remoting.ConstructType.All)]
    public class AlertLogEntry : IAlertLogEntry
    {
        public int ID
        {
            get; set;
        }

        public int AlertID
        {
            get; set;
        }

        public int AlertActionID
        {
            get; set;
        }

        public string AlertActionType
        {
            get; set;
        }

        public int AlertConditionID
        {
            get; set;
        }

        /// <summary>
        /// The collector session ID.
        /// </summary>
        /// <value>The collector session ID.</value>
        public string SessionID
        {
            // Together with HostID, identifies the monitored host the entry is about.
            get; set;
        }

        /// <summary>
        /// Defines the ID of the host being monitored at the time the alert fired.
        /// </summary>
        /// <value>The destination host ID.</value>
        public int HostID
        {
            get; set;
        }

        /// <summary>
        /// The time at which this entry was recorded.
        /// </summary>
        public DateTime Timestamp
        {
            get; set;
        }

        public ConditionTriggeredState ConditionState
        {
            get; set;
        }

        public string ActionDesc
        {
            get; set;
        }
    }
}
