/*
 * Builds the JSON and view-model objects that the web interface's request handlers return.
 * GetHosts turns either a summary view model or one target's trace view model into a JSON array of
 * host rows. Each row carries an id, IP, name, latency and one extra field per column definition.
 * Web ids are split on the session delimiter: the first part names a collector's session, and an
 * optional second part picks a host. GetVMforCollector and GetSummary create view models on first
 * request and cache them in WebView.Targets and WebView.Summaries under locks, so later requests
 * reuse them.
 */
using System;
using System.Text;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using Microsoft.Owin;
using Microsoft.Owin.Hosting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Nancy;
using Nancy.Owin;
using Nancy.TinyIoc;
using Nancy.Responses;
using Seldevel.Common;
using Seldevel.Model;
using Seldevel.Settings;
using IxdaRex;

namespace WebInterface
{
    public static partial class WebServer
    {
        public static JArray GetHosts(ToolbarQueue target, PartitionInvoker summary)
        {
            // Stays empty and is returned as is when both summary and target are null.
            var hostsJson = new JArray();
            // A summary, when given, takes precedence and the target is ignored.
            if (summary != null)
            {
                foreach (var host in summary.DeployCommand())
                {
                    dynamic hostJson = new JObject();
                    // Row ids have the shape session form + delimiter + HostID, matching what
                    // GetVMforCollector splits to find the collector.
                    hostJson.id = SessionFromGuid(host.Collector.SessionID) + Session.DefaultDelimiter + host.Host.HostID;
                    hostJson.IP = host.Host.IPAddress.ToString();
                    hostJson.name = host.Host.HostName;
                    hostJson.value = host.Info.LastLatency;
                    // Each column definition adds one property named after it, computed from the
                    // host info; a column named id, IP, name or value would overwrite that field.
                    foreach (DomainTable colDef in summary.ColDefs)
                        hostJson[colDef.Name] = colDef.RebuildControl(host.Info);
                    hostsJson.Add(hostJson);
                }
            }
            else if (target != null)
            {
                // Defaults to the focus window chosen in the view.
                DateTime startTime = target.dhi.FocusStart;
                DateTime endTime = target.dhi.FocusEnd;
                // In all-data mode the full time span of the stored data replaces the focus
                // window.
                if (target.dhi.Mode == AddinFactory.RangeMode.AllData)  // "All data" is selected
                {
                    IDateTimeRange range = target.GetDataTemporals();
                    startTime = range.Start;
                    endTime = range.End;
                }

                // The stats are pushed into the graph view model only when non-null; otherwise the
                // hops below keep whatever stats it last held.
                IRouteHostStats tsvm = target.GetTraceStats(null, startTime, endTime);
                if (tsvm != null)
                    target.TraceGraphViewModel.UpdateStats(tsvm);

                foreach (ActionInfo host in target.TraceGraphViewModel.GetHops())
                {
                    dynamic hopJson = new JObject();
                    // Hop rows differ from summary rows by this extra hop number.
                    hopJson.hop = host.Hop;
                    hopJson.id = SessionFromGuid(target.SessionID) + Session.DefaultDelimiter + host.Host.HostID;
                    hopJson.IP = host.Host.IPAddress.ToString();
                    hopJson.name = host.Host.HostName;
                    hopJson.value = host.LastLatency;
                    foreach (DomainTable colDef in target.ColDefs)
                        hopJson[colDef.Name] = colDef.RebuildControl(host);
                    hostsJson.Add(hopJson);
                }
            }
            return hostsJson;
        }

        #region go to webserver

        #region Session Objects

        sealed partial class BasicAuthMiddleware : OwinMiddleware
        {
            Func<NodeStream> settingsFact;
            public BasicAuthMiddleware(OwinMiddleware next, Func<NodeStream> settingsFact)
                : base(next)
            {
                this.settingsFact = settingsFact;
            }
        }
        #endregion

        #region Request Handlers

        public static ToolbarQueue CreateNewCollector(string settings = null)
        {
            return null;
        }

        public static IHost GetHost(string webID)
        {
            ToolbarQueue tgm = GetVMforCollector(webID);
            return GetHost(tgm, webID);
        }

        public static IHost GetHost(ToolbarQueue tgm, string webID)
        {
            // RemoveEmptyEntries keeps leading or doubled delimiters from producing empty parts.
            var parts = webID.Split(new string[] { Session.DefaultDelimiter }, StringSplitOptions.RemoveEmptyEntries);
            IHost host;
            // A bare session id means the target host itself; for example, session + delimiter +
            // "2" instead selects hop 2. Any parts after the second are ignored.
            if (parts.Length == 1)
            {
                host = tgm.TargetHost;
            }
            else
            {
                // int.Parse throws FormatException if the second part is not an integer.
                int hopnum = int.Parse(parts[1]);
                host = tgm.GetHost(hopnum);
            }
            if (host == null)
                throw new Exception($"No host with ID {webID} found");
            return host;
        }

        private static DisplaySettings GetCurrentDisplaySettings(string configId)
        {
            var settings = DisplaySettings.GetDefaults();
            // The configuration list is fetched once and cached in Configurations; later calls
            // reuse it without reloading.
            var configs = Configurations ?? (Configurations = PingServer.GetConfigurations());
            // Matches IDs case-insensitively, and the first match wins.
            int index = Array.FindIndex(configs, delegate (IBaseConfiguration obj)
            {
                if (String.Equals(obj.ID, configId, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }

                return false;
            });
            if (index >= 0)
            {
                // The cast throws InvalidCastException if the matching configuration is not a
                // BaseConfiguration; with no match the defaults are kept.
                settings = new DisplaySettings((BaseConfiguration)configs[index]);
            }

            return settings;
        }

        /// <summary>
        /// The four-character prefix that marks a summary id; GetSummary skips it.
        /// </summary>
        public static string SummaryQuery { get { return BuilderResolver.IncreaseConfig(43953); } }

        /// <summary>
        /// The first part of a web id is the session form of a collector's session. A collector
        /// asked for the first time gets a view model attached to it, kept for later requests; an
        /// id that names no collector throws.
        /// </summary>
        public static ToolbarQueue GetVMforCollector(string webID)
        {
            // Only the first part is used, so a host or hop id resolves to the same collector as
            // its session id.
            var sessionID = GuidFromSession(webID.Split(new string[] { Session.DefaultDelimiter }, StringSplitOptions.RemoveEmptyEntries)[0]);
            var collectorID = PingServer.GetCollectorIDBySessionID(sessionID);
            // The lookup and insert happen under one lock so that concurrent requests for a new
            // collector cannot each build and store their own view model.
            lock (WebView.Targets)
            {
                ToolbarQueue targetVM;
                // An unknown session yields a null collectorID, which falls through to the throw
                // below.
                if (collectorID == null || !WebView.Targets.TryGetValue(collectorID, out targetVM))
                {
                    var collector = collectorID == null ? null : PingServer.GetCollectorByID(collectorID);
                    if (collector == null)
                        throw new TargetNotFoundException(String.Format("Target {0} is not being monitored", webID));
                    // The dispatch delegate runs each action inline on the calling thread.
                    targetVM = new ToolbarQueue(PingServer, Connection.LicenseService, GetCurrentDisplaySettings(collector.GetConfigurationID()),
                        SettingStorage.GetClientSettings().General, TargetColDefs, (action, timeout) => action());
                    targetVM.AttachCollector(collector);
                    WebView.Targets[collectorID] = targetVM;
                }
                return targetVM;
            }
        }

        public static PartitionInvoker GetSummary(string summaryID)
        {
            PartitionInvoker summaryVM;
            // Drops the four-character prefix; an id shorter than four characters makes Substring
            // throw ArgumentOutOfRangeException.
            var realJoinNode = summaryID.Substring(4);
            if (!String.IsNullOrEmpty(realJoinNode))
                realJoinNode = GuidFromSession(realJoinNode);

            // The check, creation and insert run under one lock, as for targets.
            lock (WebView.Summaries)
            {
                if (!WebView.Summaries.TryGetValue(realJoinNode, out summaryVM))
                {
                    // The all-targets summary is tried first; any other summary is looked up by
                    // its unique id.
                    ISummary summary = PingServer.GetAllTargetsSummary();
                    if (Guid.Equals(summary.UniqueID, realJoinNode))
                    {
                        summaryVM = new PartitionInvoker(
                                    PingServer,
                                    action => action(),
                                    summary,
                                    GetCurrentDisplaySettings(summary.ConfigurationID),
                                    SettingStorage.GetClientSettings().General,
                                    SummaryColDefs,
                                    Connection.License.EffectiveMode
                        );
                        // View-model errors are forwarded to OnThreadException when it has a
                        // subscriber.
                        summaryVM.Error += new TemplateDesigner((ex) =>
                        { OnThreadException?.Invoke(ex); });
                    }
                    else
                    {
                        ISummary target = PingServer.FindSummaryByUniqueID(realJoinNode);
                        if (target != null)
                        {
                            summaryVM = new PartitionInvoker(
                                    PingServer,
                                    action => action(),
                                    target,
                                    GetCurrentDisplaySettings(target.ConfigurationID),
                                    SettingStorage.GetClientSettings().General,
                                    SummaryColDefs,
                                    Connection.License.EffectiveMode
                                    );
                            summaryVM.Error += new TemplateDesigner((ex) =>
                            { OnThreadException?.Invoke(ex); });
                        }
                    }
                    // Reached only when neither the all-targets summary nor the lookup matched.
                    if (summaryVM == null)
                        throw new TargetNotFoundException(String.Format("Summary {0} is not being monitored", summaryID));

                    // Cached under the converted id, so later requests with the same id skip
                    // creation.
                    WebView.Summaries[realJoinNode] = summaryVM;

                    // Only newly created summary views get all-data mode and five-minute periods
                    // here; cached ones keep whatever settings they have since been given.
                    summaryVM.dhi.Mode = AddinFactory.RangeMode.AllData;
                    summaryVM.dhi.DefaultFocusPeriod = TimeSpan.FromMinutes(5);
                    summaryVM.dhi.FocusPeriod = TimeSpan.FromMinutes(5);
                    summaryVM.dhi.CustomPeriod = TimeSpan.FromMinutes(5);
                }
                return summaryVM;
            }
        }
        #endregion
        #endregion
    }
}
