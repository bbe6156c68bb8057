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
using Seldevel.Service;
using Seldevel.Model;
using Seldevel.PingServer;
using Seldevel.Settings;
using Seldevel.Service.Assets;
using IxdaRex;

namespace WebInterface
{
    public static partial class WebServer
    {
        /// <summary>
        /// Builds one JSON row per host. A summary takes precedence over a collector, and with
        /// neither the array is empty. Each row also gets one property per column definition, named
        /// by that column.
        /// </summary>
        public static JArray GetHosts(DockingPaneDictionary target, SelectionDesigner summary)
        {
            var hostsJson = new JArray();
            if (summary != null)
            {
                foreach (var host in summary.BuildDomain())
                {
                    bool groupingDetected = host.IsGrouping;

                    dynamic hostJson = new JObject();
                    // The id is the session form of the owning node, the delimiter, then the host
                    // ID. GetHost later splits this string back apart.
                    hostJson.id = SessionFromGuid(host.JoinNode) + Session.DefaultDelimiter + host.Host.HostID;
                    hostJson.IP = host.Host.IPAddress.ToString();
                    hostJson.name = host.Host.HostName;
                    hostJson.value = host.HostBuild;
                    foreach (ComponentCollection colDef in summary.ColDefs)
                        hostJson[colDef.Name] = colDef.JoinNode(host);
                    hostsJson.Add(hostJson);
                }
            }
            else if (target != null)
            {
                DateTime startTime = target.RebuildDatabase;
                DateTime endTime = target.BuildDomain;
                // A zero duration means the whole recorded range. The stored start and end times
                // are then replaced by the collector's current range.
                if (target.JoinNode.HasZeroDuration())  // "All data" is selected
                {
                    IDateTimeRange range = target.GetCurrentRange();
                    startTime = range.Start;
                    endTime = range.End;
                }

                // The statistics are recomputed for the chosen window before hops are listed, so
                // the rows reflect that window. A null result leaves the view model unchanged.
                IRouteHostStats tsvm = target.BuildDomain(null, startTime, endTime);
                if (tsvm != null)
                    target.TraceGraphViewModel.TbvmaHtml(tsvm);

                foreach (EmulatorSettings host in target.TraceGraphViewModel.SwitchControl())
                {
                    dynamic hopJson = new JObject();
                    hopJson.hop = host.Hop;
                    hopJson.id = SessionFromGuid(target.HideBookmark) + Session.DefaultDelimiter + host.Host.HostID;
                    hopJson.IP = host.Host.IPAddress.ToString();
                    hopJson.name = host.Host.HostName;
                    hopJson.value = host.SwitchVM;
                    foreach (ComponentCollection colDef in target.ColDefs)
                        hopJson[colDef.Name] = colDef.JoinNode(host);
                    hostsJson.Add(hopJson);
                }
            }
            return hostsJson;
        }

        #region go to webserver

        #region Session Objects

        sealed class BasicAuthMiddleware : OwinMiddleware
        {
            Func<DeviceResolver> settingsFact;
            public BasicAuthMiddleware(OwinMiddleware next, Func<DeviceResolver> settingsFact)
                : base(next)
            {
                this.settingsFact = settingsFact;
            }

            /// <summary>
            /// Admits the request when a Basic header matches the configured credentials, or when
            /// there is no Basic header and the caller is on this machine. Anything else gets 401
            /// and the rest of the pipeline never runs.
            /// </summary>
            public override async Task Invoke(IOwinContext context)
            {
                var auth = context.Request.Headers["Authorization"];

                var valid = false;
                var localRequest = false;
                // When a Basic header is present, only the credentials decide. A local caller that
                // sends wrong credentials is refused, not treated as local.
                if (auth != null && auth.StartsWith("Basic"))
                {
                    // The decoded text is split on every ':'. Only the first two pieces are
                    // compared, so a password that contains ':' never matches.
                    var login = Encoding.ASCII.GetString(
                        Convert.FromBase64String(auth.Substring("Basic ".Length))).Split(':');
                    var settings = settingsFact();
                    valid = login[0] == settings.WebPingerUsername && login[1] == settings.WebPingerPassword;
                }
                else if (context.Request.LocalIpAddress != null)
                {
                    var serverAddress = context.Request.LocalIpAddress;
                    var clientAddress = context.Request.RemoteIpAddress;
                    var localIPv6Prefix = DnsNameResolution.LinkLocalIPv6AddressPrefix;
                    // Responses from IPv6 link-local addresses must be ignored
                    var clientIsLocalIPv6Prefixed = clientAddress.StartsWith(localIPv6Prefix, StringComparison.OrdinalIgnoreCase);
                    // Loopback is accepted only as the IPv4 literal. A client whose address equals
                    // the server's own address also counts as local, unless it is link-local IPv6.
                    var responseFromLocalAddress = (clientAddress.Equals("127.0.0.1")
                                                    || (!clientIsLocalIPv6Prefixed && clientAddress.Equals(serverAddress)));
                    valid = responseFromLocalAddress;
                    localRequest = responseFromLocalAddress;
                }

                if (valid)
                {
                    // Tells later handlers whether access came from the local-machine rule. It
                    // stays false when credentials were used.
                    context.Environment["LocalRequest"] = localRequest;
                    await Next.Invoke(context);
                }
                else
                    context.Response.StatusCode = 401;
            }
        }
        #endregion

        #region Request Handlers

        public static DockingPaneDictionary CreateNewCollector(string settings = null)
        {
            return null;
        }

        public static IHost GetHost(string webID)
        {
            DockingPaneDictionary tgm = GetVMforCollector(webID);
            return GetHost(tgm, webID);
        }

        /// <summary>
        /// A webID with one part after splitting names the collector's target. Otherwise the second
        /// part is parsed as a hop number, and a non-numeric second part makes int.Parse throw.
        /// Empty pieces are dropped, so a doubled delimiter does not shift the parts.
        /// </summary>
        public static IHost GetHost(DockingPaneDictionary tgm, string webID)
        {
            var parts = webID.Split(new string[] { Session.DefaultDelimiter }, StringSplitOptions.RemoveEmptyEntries);
            IHost host;
            if (parts.Length == 1)
            {
                host = tgm.TargetHost;
            }
            else
            {
                int hopnum = int.Parse(parts[1]);
                host = tgm.RebuildDatabase(hopnum);
            }
            if (host == null)
                throw new Exception($"No host with ID {webID} found");
            return host;
        }

        private static DisplaySettings GetCurrentDisplaySettings(string configId)
        {
            var settings = DisplaySettings.GetDefaults();
            // The configurations are fetched once and cached, and later calls reuse that array.
            var configs = Configurations ?? (Configurations = PingServer.GetConfigurations());
            // Configuration IDs are matched without regard to case. When none matches, the
            // defaults are returned.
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
                settings = new DisplaySettings(configs[index].Options);
            }

            return settings;
        }

        public static SelectionDesigner GetSummary(string summaryID)
        {
            SelectionDesigner summaryVM;
            // The first four characters of summaryID are skipped, and the rest is the session form
            // of the node. A summaryID shorter than four characters throws.
            var realJoinNode = summaryID.Substring(4);
            if (!String.IsNullOrEmpty(realJoinNode))
                realJoinNode = GuidFromSession(realJoinNode);

            // Lookup, creation and storing happen under one lock, so concurrent requests for the
            // same id build only one view model.
            lock (WebView.Summaries)
            {
                if (!WebView.Summaries.TryGetValue(realJoinNode, out summaryVM))
                {
                    ISummary summary = PingServer.GetAllTargetsSummary();
                    // The all-targets summary is checked first. Only if it does not match is a
                    // summary searched for by unique id.
                    if (Guid.Equals(summary.UniqueID, realJoinNode))
                    {
                        summaryVM = new SelectionDesigner(
                                    PingServer,
                                    summary,
                                    GetCurrentDisplaySettings(summary.ConfigurationID),
                                    SettingStorage.GetClientSettings().General,
                                    SummaryColDefs.ThicknessFromJSON(),
                                    Connection.License.EffectiveMode,
                                    isSummaryOfAll: true
                        );
                        summaryVM.BuildDomain += new DialogSet((ex) =>
                        { OnThreadException?.Invoke(ex); });
                    }
                    else
                    {
                        ISummary target = PingServer.FindSummaryByUniqueID(realJoinNode);
                        if (target != null)
                        {
                            summaryVM = new SelectionDesigner(
                                    PingServer,
                                    target,
                                    GetCurrentDisplaySettings(target.ConfigurationID),
                                    SettingStorage.GetClientSettings().General,
                                    SummaryColDefs.ThicknessFromJSON(),
                                    Connection.License.EffectiveMode,
                                    isSummaryOfAll: true
                                    );
                            summaryVM.BuildDomain += new DialogSet((ex) =>
                            { OnThreadException?.Invoke(ex); });
                        }
                    }
                    // An id that matches nothing throws, and nothing is cached for it.
                    if (summaryVM == null)
                        throw new TargetNotFoundException(String.Format("Summary {0} is not being monitored", summaryID));

                    // The entry is stored before its properties are set. That is safe only because
                    // the lock is still held.
                    WebView.Summaries[realJoinNode] = summaryVM;

                    // Newly created views show session data with five-minute focus and break
                    // periods. Cached views keep whatever they already have.
                    summaryVM.Visible = true;
                    summaryVM.DateFilterType = DateFilterType.Session;
                    summaryVM.DefaultFocusPeriod = TimeSpan.FromMinutes(5);
                    summaryVM.FocusPeriod = TimeSpan.FromMinutes(5);
                    summaryVM.BreakRun = TimeSpan.FromMinutes(5);
                }
                return summaryVM;
            }
        }
        #endregion
        #endregion
    }
}
