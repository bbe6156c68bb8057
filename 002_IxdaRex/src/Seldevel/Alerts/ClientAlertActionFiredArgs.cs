/*
 * Carries the details of one fired client alert action as a plain settable data object: the alert
 * and host it concerns, the session, the action's ID, its type string and serialized form, two
 * flags about the condition state, and an attached trace-event payload.
 */
using System;
using Seldevel.Model;
using Remoting;

namespace Seldevel.Alerts
{
    [ConstructClass(ConstructType.All)]
    public class ClientAlertActionFiredArgs : IClientAlertActionEventArgs
    {
        /// <summary>
        /// The empty public constructor lets the object be created first and then filled in
        /// property by property.
        /// </summary>
        public ClientAlertActionFiredArgs()
        {
        }

        public Int32 AlertID
        {
            get;
            set;
        }

        public string AlertName
        {
            get;
            set;
        }

        public Int32 HostID
        {
            get;
            set;
        }

        public string SessionID
        {
            get;
            set;
        }

        public Int32 AlertActionID
        {
            get;
            set;
        }

        public string AlertActionType
        {
            get;
            set;
        }

        public string SerializedAlertAction
        {
            get;
            set;
        }

        public bool ConditionStatePassed
        {
            get;
            set;
        }

        public bool ConditionStateChanged
        {
            get;
            set;
        }

        public ITraceEventArgs TraceEventArgs
        {
            get;
            set;
        }
    }
}
