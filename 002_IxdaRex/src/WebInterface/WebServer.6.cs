/*
 * Builds the JSON reply for a web request about one target or one summary, running ProcessRequest
 * first unless the caller says not to. With neither a target nor a summary given, it looks up the
 * all-targets summary instead. Extra sections are added only when their query keys are present:
 * the summary list, column definitions, hosts and configurations. Target and summary write their
 * data under the same key, so a non-null target replaces the summary's data.
 */
using System.Linq;
using Nancy;
using Newtonsoft.Json.Linq;
using IxdaRex;

namespace WebInterface {
    public static partial class WebServer {
        public static Nancy.Response GetResponse(ToolbarQueue target, PartitionInvoker summary, Request request, bool processRequestToo = true) {
            // ProcessRequest runs before any state is read, so the JSON reflects any changes it
            // makes; pass false when the request has already been handled.
            if (processRequestToo) {
                ProcessRequest(target, summary, request);
            }
            JObject jObject = new JObject();
            // With neither a summary nor a target, falls back to the all-targets summary, or to
            // null when none is flagged IsAllTargets.
            if (summary == null && target == null) {
                // The lookup key is this prefix plus the session string derived from the summary's
                // UniqueID, built the same way as each list entry's key further down.
                string summaryPrefix = BuilderResolver.IncreaseConfig(43953);
                Seldevel.Model.ISummaryDetails iSummaryDetails = Enumerable.FirstOrDefault<Seldevel.Model.ISummaryDetails>(PingServer.GetAllSummaryDetails(), (Seldevel.Model.ISummaryDetails s) => s.IsAllTargets);
                string text = iSummaryDetails == null ? null : iSummaryDetails.UniqueID;
                summary = GetSummary(summaryPrefix + SessionFromGuid(text));
            }
            if (summary != null) {
                summary.DisablePlugin();
                jObject[BuilderResolver.IncreaseConfig(45696)] = SummaryToJson(summary);
            }
            // This is written after the summary under the same key, so when both are non-null the
            // target's JSON is the one sent.
            if (target != null) {
                target.TraceGraphViewModel.Refresh();
                jObject[BuilderResolver.IncreaseConfig(45696)] = TargetToJson(target);
            }
            if (request.Query[BuilderResolver.IncreaseConfig(45723)] != null) {
                JArray jArray = new JArray();
                JObject jObject2 = new JObject();
                // OrderByDescending on a bool puts true first, so the all-targets summary leads
                // and the rest follow by name; for example, "B", "A" and an all-targets "Z" come
                // out as Z, A, B.
                IOrderedEnumerable<Seldevel.Model.ISummaryDetails> summaries = Enumerable.ThenBy<Seldevel.Model.ISummaryDetails, string>(Enumerable.OrderByDescending<Seldevel.Model.ISummaryDetails, bool>(PingServer.GetAllSummaryDetails(), (Seldevel.Model.ISummaryDetails s) => s.IsAllTargets), (Seldevel.Model.ISummaryDetails s) => s.Name);
                foreach (Seldevel.Model.ISummaryDetails iSummaryDetails2 in summaries) {
                    jObject2 = new JObject();
                    jObject2[BuilderResolver.IncreaseConfig(45099)] = BuilderResolver.IncreaseConfig(43953) + SessionFromGuid(iSummaryDetails2.UniqueID);
                    jObject2[BuilderResolver.IncreaseConfig(45399)] = iSummaryDetails2.Name ?? BuilderResolver.IncreaseConfig(45742);
                    jObject2[BuilderResolver.IncreaseConfig(45773)] = Enumerable.Count<Seldevel.Model.ISummaryItem>(iSummaryDetails2.Hosts);
                    // This flag is false only for the all-targets summary.
                    jObject2[BuilderResolver.IncreaseConfig(45422)] = !iSummaryDetails2.IsAllTargets;
                    jArray.Add(jObject2);
                }
                jObject[BuilderResolver.IncreaseConfig(45723)] = jArray;
            }
            // Either query key asks for column definitions. Here the summary's take precedence
            // over the target's, the reverse of the main payload. Nothing is added when both are
            // null.
            if (request.Query[BuilderResolver.IncreaseConfig(45796)] != null || request.Query[BuilderResolver.IncreaseConfig(45552)] != null) {
                if (summary != null) {
                    jObject[BuilderResolver.IncreaseConfig(45811)] = ColumnDefsToJObject(summary.ColDefs);
                } else if (target != null) {
                    jObject[BuilderResolver.IncreaseConfig(45811)] = ColumnDefsToJObject(target.ColDefs);
                }
            }
            if (request.Query[BuilderResolver.IncreaseConfig(45836)] != null) {
                jObject[BuilderResolver.IncreaseConfig(45859)] = GetHosts(target, summary);
            }
            if (request.Query[BuilderResolver.IncreaseConfig(45870)] != null) {
                Seldevel.Settings.IBaseConfiguration[] configurations = PingServer.GetConfigurations();
                JArray jArray2 = new JArray();
                int num = 0;
                while (num < Enumerable.Count<Seldevel.Settings.IBaseConfiguration>(configurations)) {
                    // Each configuration is added as a two-element array holding its ID and its
                    // Name.
                    jArray2.Add(new JArray {
                        new string[] {
                            configurations[num].ID,
                            configurations[num].Name
                        }
                    });
                    num++;
                }
                jObject[BuilderResolver.IncreaseConfig(45897)] = jArray2;
            }
            // Nancy's string-to-Response conversion makes the serialized JSON the body. The
            // content type is set on the next line.
            Nancy.Response response = (Nancy.Response)jObject.ToString();
            response.ContentType = BuilderResolver.IncreaseConfig(45939);
            return response;
        }
    }
}
