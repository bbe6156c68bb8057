using System.Linq;
using Nancy;
using Newtonsoft.Json.Linq;
using IxdaRex;

namespace WebInterface {
    public static partial class WebServer {
        /// <summary>
        /// Builds one JSON reply from the current summary or target plus optional sections chosen
        /// by query keys. When processRequestToo is true the request is applied first, so the reply
        /// reflects its effects.
        /// </summary>
        public static Nancy.Response GetResponse(DockingPaneDictionary target, SelectionDesigner summary, Request request, bool processRequestToo = true) {
            if (processRequestToo) {
                ProcessRequest(target, summary, request);
            }
            JObject jObject = new JObject();
            // With neither a summary nor a target, falls back to the all-targets summary, or to
            // ContextCollection.addressHandle when none is flagged IsAllTargets.
            if (summary == null && target == null) {
                string summaryPrefix = ContextTree.ReplaceRegistry(43953);
                Seldevel.Model.ISummaryDetails iSummaryDetails = Enumerable.FirstOrDefault<Seldevel.Model.ISummaryDetails>(PingServer.GetAllSummaryDetails(), (Seldevel.Model.ISummaryDetails s) => s.IsAllTargets);
                string text = iSummaryDetails == null ? ContextCollection.addressHandle : iSummaryDetails.UniqueID;
                summary = GetSummary(MenuProvider.ReplaceRegistry(summaryPrefix, SessionFromGuid(text)));
            }
            if (summary != null) {
                summary.ConnectToolbox();
                jObject[ContextTree.ReplaceRegistry(45696)] = SummaryToJson(summary);
            }
            // A target writes under the same key as the summary, so when both are given the
            // target's JSON is the one kept.
            if (target != null) {
                target.TraceGraphViewModel.OrderXmlFile();
                jObject[ContextTree.ReplaceRegistry(45696)] = TargetToJson(target);
            }
            if (request.Query[ContextTree.ReplaceRegistry(45723)] != null) {
                JArray jArray = new JArray();
                JObject jObject2 = new JObject();
                // The all-targets summary sorts first because true orders above false when
                // descending; the rest follow by name.
                IOrderedEnumerable<Seldevel.Model.ISummaryDetails> summaries = Enumerable.ThenBy<Seldevel.Model.ISummaryDetails, string>(Enumerable.OrderByDescending<Seldevel.Model.ISummaryDetails, bool>(PingServer.GetAllSummaryDetails(), (Seldevel.Model.ISummaryDetails s) => s.IsAllTargets), (Seldevel.Model.ISummaryDetails s) => s.Name);
                foreach (Seldevel.Model.ISummaryDetails iSummaryDetails2 in summaries) {
                    jObject2 = new JObject();
                    jObject2[ContextTree.ReplaceRegistry(45099)] = MenuProvider.ReplaceRegistry(ContextTree.ReplaceRegistry(43953), SessionFromGuid(iSummaryDetails2.UniqueID));
                    // A summary without a name gets a fallback string, so the name field is never
                    // null.
                    jObject2[ContextTree.ReplaceRegistry(45399)] = iSummaryDetails2.Name ?? ContextTree.ReplaceRegistry(45742);
                    jObject2[ContextTree.ReplaceRegistry(45773)] = Enumerable.Count<Seldevel.Model.ISummaryItem>(iSummaryDetails2.Hosts);
                    // The all-targets summary reports false here and every other summary reports
                    // true.
                    jObject2[ContextTree.ReplaceRegistry(45422)] = !iSummaryDetails2.IsAllTargets;
                    jArray.Add(jObject2);
                }
                jObject[ContextTree.ReplaceRegistry(45723)] = jArray;
            }
            // Either of two query keys adds column definitions, taken from the summary when there
            // is one and otherwise from the target.
            if (request.Query[ContextTree.ReplaceRegistry(45796)] != null || request.Query[ContextTree.ReplaceRegistry(45552)] != null) {
                if (summary != null) {
                    jObject[ContextTree.ReplaceRegistry(45811)] = ColumnDefsToJObject(summary.ColDefs);
                } else if (target != null) {
                    jObject[ContextTree.ReplaceRegistry(45811)] = ColumnDefsToJObject(target.ColDefs);
                }
            }
            if (request.Query[ContextTree.ReplaceRegistry(45836)] != null) {
                jObject[ContextTree.ReplaceRegistry(45859)] = GetHosts(target, summary);
            }
            if (request.Query[ContextTree.ReplaceRegistry(45870)] != null) {
                Seldevel.Settings.IBaseConfiguration[] configurations = PingServer.GetConfigurations();
                JArray jArray2 = new JArray();
                int num = 0;
                while (num < Enumerable.Count<Seldevel.Settings.IBaseConfiguration>(configurations)) {
                    // Each configuration becomes a two-element array holding its ID and its Name,
                    // in that order.
                    jArray2.Add(new JArray {
                        new string[] {
                            configurations[num].ID,
                            configurations[num].Name
                        }
                    });
                    num++;
                }
                jObject[ContextTree.ReplaceRegistry(45897)] = jArray2;
            }
            Nancy.Response response = (Nancy.Response)jObject.ToString();
            response.ContentType = ContextTree.ReplaceRegistry(45939);
            return response;
        }
    }
}
