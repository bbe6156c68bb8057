/*
 * Implements the alert system interface as a remote proxy on top of the Remotable base. Data calls
 * pass a member name and their arguments to DoRemoteFunction, and event handlers are registered or
 * removed under the event's name through SubscribeEvent and UnsubscribeEvent. The email settings
 * and condition-state triggers cannot be read through it, and action names are answered locally.
 */
using System;
using System.Collections.Generic;
using Remoting;
using Seldevel.Settings.Server;

namespace Seldevel.Alerts
{
    public sealed class RemoteAlertSystem : Remotable, IAlertSystem
    {
        public RemoteAlertSystem(string RemoteHandlerName, IClientTransport transport) : 
            base(RemoteHandlerName, transport)
        {
        }

        /// <summary>
        /// Reading this property always throws InvalidOperationException, as does reading
        /// ConditionStateTriggers below.
        /// </summary>
        public EmailSettings EmailSettings
        {
            get
            {
                throw new InvalidOperationException();
            }
        }

        public ConditionStateTrigger[] ConditionStateTriggers
        {
            get
            {
                throw new InvalidOperationException();
            }
        }

        public event IxdaRex.MemoryType ClientAlertActionFired
        {
            add
            {
                // nameof keeps the subscription key in step with the event's name if the event is
                // renamed.
                SubscribeEvent(value, nameof(ClientAlertActionFired));
            }
            remove
            {
                UnsubscribeEvent(value, nameof(ClientAlertActionFired));
            }
        }

        public event IxdaRex.ConnectionStream ClientAlertActionTested
        {
            add
            {
                SubscribeEvent(value, nameof(ClientAlertActionTested));
            }
            remove
            {
                UnsubscribeEvent(value, nameof(ClientAlertActionTested));
            }
        }

        /// <summary>
        /// Answered locally with the same fixed text for every type ID, without a remote call.
        /// </summary>
        public string GetAlertActionName(string alertActionTypeID)
        {
            return "Remote Alert";
        }

        public IEnumerable<AlertLogEntry> GetAlertLogEntries()
        {
            // The type argument gives the expected result type; calls with no result use the
            // non-generic DoRemoteFunction, as in AddHostToAlert.
            return DoRemoteFunction<IEnumerable<AlertLogEntry>>(GetMemberName ("GetAlertLogEntries"));
        }

        public IEnumerable<ISessionAlertConfig> GetAllAlertConfigsForSession(string sessionId)
        {
            return DoRemoteFunction<IEnumerable<ISessionAlertConfig>>(GetMemberName ("GetAllAlertConfigsForSession"), sessionId);
        }

        public void AddHostToAlert(Int32 alertID, string sessionID, Int32 hostID)
        {
            DoRemoteFunction(GetMemberName ("AddHostToAlert"), alertID, sessionID, hostID);
        }

        public string AddMaskToAlert(Int32 alertID, Int32 maskID, string mask)
        {
            return DoRemoteFunction<string>(GetMemberName ("AddMaskToAlert"), alertID, maskID, mask);
        }

        public void SaveAlertConfigs(IEnumerable<AlertComponentConfigBundle> configBundles)
        {
            DoRemoteFunction(GetMemberName ("SaveAlertConfigs"), configBundles);
        }

        public Int32 GetAlertConfigCount()
        {
            return DoRemoteFunction<Int32>(GetMemberName ("GetAlertConfigCount"));
        }
    }
}
