/*
 * Remoting payload for one fired alert action. It carries the alert ID and name, the host and
 * session, and the action ID and type. The action itself travels as a serialized string, alongside
 * flags for whether the condition passed and whether its state changed, and the related
 * ITraceEventArgs.
 */
using Seldevel.Model;
using Remoting;

namespace Seldevel.Alerts
{
    [Remoting.Contract(1)]
    public interface IClientAlertActionEventArgs
    {
        #region IAlertActionEventArgs Members

        [Remoting.Member(1)]
        int AlertID { get; set; }
        [Remoting.Member(2)]
        string AlertName { get; set; }
        [Remoting.Member(3)]
        int HostID { get; set; }
        [Remoting.Member(4)]
        string SessionID { get; set; }
        [Remoting.Member(5)]
        int AlertActionID { get; set; }
        [Remoting.Member(6)]
        string AlertActionType { get; set; }
        /// <summary>
        /// Arrives as text next to AlertActionType, so a receiver must turn it back into an object
        /// itself.
        /// </summary>
        [Remoting.Member(7)]
        string SerializedAlertAction { get; set; }
        [Remoting.Member(8)]
        bool ConditionStatePassed { get; set; }
        [Remoting.Member(9)]
        bool ConditionStateChanged { get; set; }
        [Remoting.Member(10)]
        ITraceEventArgs TraceEventArgs { get; set; }

        #endregion
    }
}
