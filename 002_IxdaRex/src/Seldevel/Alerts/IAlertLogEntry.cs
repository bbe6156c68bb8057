/*
 * Remoting contract for one alert log record. It links an alert, its action and its condition to a
 * session and a host by ID. It also holds a timestamp, the ConditionTriggeredState and an action
 * description. Member tags run 1 to 10 in declaration order. SessionID is a string, while the
 * other IDs are ints.
 */
using Remoting;
using System;

namespace Seldevel.Alerts
{
    [Remoting.Contract(1)]
    public interface IAlertLogEntry
    {
        [Remoting.Member(1)]
        int ID { get; set; }
        [Remoting.Member(2)]
        int AlertID { get; set; }
        [Remoting.Member(3)]
        int AlertActionID { get; set; }
        [Remoting.Member(4)]
        string AlertActionType { get; set; }
        [Remoting.Member(5)]
        int AlertConditionID { get; set; }
        [Remoting.Member(6)]
        string SessionID { get; set; }
        [Remoting.Member(7)]
        int HostID { get; set; }
        [Remoting.Member(8)]
        DateTime Timestamp { get; set; }
        [Remoting.Member(9)]
        ConditionTriggeredState ConditionState { get; set; }
        [Remoting.Member(10)]
        string ActionDesc { get; set; }
    }
}
