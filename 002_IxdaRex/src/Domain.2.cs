/*
 * Declares a holder for one static ISquad reference and the DomainList contract over Seldevel
 * alert types: six methods each accept one bundle, binding or config object, five act on a string
 * id, one returns the AlertConfigCollections, one takes a log entry with an int, and one yields
 * log entries. The file-local aliases name a six-argument progress-percent function, host lists
 * and dictionaries, and a list pairing alert configs with type arrays.
 */
using System;
using System.Collections.Generic;
using Seldevel.Model;
using Seldevel.Utils;
using components = System.ComponentModel.Design;
using GrabProgressPercent = System.Func<int, Seldevel.Model.IProgressInfo, double?, double?, double?, int?, int>;
using HostCollection = System.Collections.Generic.IReadOnlyList<Seldevel.Model.IHost>;
using HostOfString = System.Collections.Generic.Dictionary<string, Seldevel.Model.IHost>;
using AlertConfigBundle = System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<Seldevel.Alerts.AlertConfig, System.Type[]>>;
namespace IxdaRex
{
    internal sealed class DomainContext
    {
        internal static Seldevel.Persistence.ISquad managerMap;
    }
    public interface DomainList
    {
        void IncreaseConfig(Seldevel.Alerts.AlertComponentConfigBundle bundle);

        void RebuildControl(Seldevel.Alerts.HostMaskAlertBinding binding);

        void CopyResource(Seldevel.Alerts.SessionHostAlertBinding binding);

        void EnableFunction(Seldevel.Alerts.AlertConfig config);

        void PublishReference(Seldevel.Alerts.AlertConditionConfig config);

        void CheckPlugin(Seldevel.Alerts.AlertActionConfig config);

        void DeployCommand(string id);

        void CloseTextFile(string id);

        void BatchBuildMenuItem(string id);

        void ExtractBitmap(string id);

        void LoadToolbox(string id);

        Seldevel.Alerts.AlertConfigCollections DisposeToolbox();

        void ProcessTextFile(Seldevel.Alerts.AlertLogEntry entry, int value);

        /// <summary>
        /// Typed as IEnumerable, so the result may be produced lazily and each enumeration can run
        /// the source again.
        /// </summary>
        System.Collections.Generic.IEnumerable<Seldevel.Alerts.AlertLogEntry> DisablePlugin();
    }
}
