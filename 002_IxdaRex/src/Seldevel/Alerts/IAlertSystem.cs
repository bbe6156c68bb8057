/*
 * Alert subsystem contract. It raises ClientAlertActionFired and ClientAlertActionTested, and
 * exposes email settings and condition state triggers. It looks up action names, reads the alert
 * log, lists alert configs per session and saves config bundles. The region methods add a host or
 * a mask to an alert and count configs.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using IxdaRex;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Settings.Server;

namespace Seldevel.Alerts
{
    public interface IAlertSystem
    {
        event MemoryType ClientAlertActionFired;

        EmailSettings EmailSettings { get; }
        ConditionStateTrigger[] ConditionStateTriggers { get; }

        event ConnectionStream ClientAlertActionTested;

        string GetAlertActionName(string alertActionTypeID);
        IEnumerable<AlertLogEntry> GetAlertLogEntries();
        /// <summary>
        /// sessionId is a string here, matching the string SessionID in log entries and action
        /// event args.
        /// </summary>
        IEnumerable<ISessionAlertConfig> GetAllAlertConfigsForSession(string sessionId);
        void SaveAlertConfigs(IEnumerable<AlertComponentConfigBundle> configBundles);

        #region UI For configuring alerts

        void AddHostToAlert(int alertID, string sessionID, int hostID);
        /// <summary>
        /// Unlike AddHostToAlert, this returns a string.
        /// </summary>
        string AddMaskToAlert(int alertID, int maskID, string mask);
        int GetAlertConfigCount();

        #endregion
    }
}
