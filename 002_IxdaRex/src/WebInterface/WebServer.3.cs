/*
 * Converts a PartitionInvoker summary into a JObject through a dynamic view, so each assignment
 * adds a property with the name written. When the summary has no display settings, defaults are
 * fetched and stored on the summary itself, so this call can change its argument.
 */
using System;
using System.Linq;
using System.Diagnostics;

using Remoting;
using IxdaRex;
using Foundation;
using MimeKit;
using CoreGraphics;
using AppKit;
using NLog;
using Newtonsoft.Json.Linq;
using Nancy;
using Nancy.Conventions;
using Nancy.Owin;
using Owin;

namespace WebInterface {
    public static partial class WebServer {
        public static JObject SummaryToJson(PartitionInvoker summary) {
            dynamic jsummary = new JObject();
            jsummary.build_domain = summary.Name;
            jsummary.ask_learn = !summary.IsAllTargets;
            jsummary.interval_secs = summary.CopyResource().TotalMinutes;
            jsummary.domain_updated = string.Format("{0}", SessionFromGuid(summary.UniqueID));
            // The focus start and end keys are added only when the summary has items; otherwise
            // the JSON lacks them.
            if (summary.HasItems) {
                jsummary.domain_time = summary.dhi.FocusStart;
                jsummary.domain_build_enabled = summary.dhi.FocusEnd;
            }
            jsummary.domain_response_time = summary.dhi.FocusPeriod.TotalSeconds;
            jsummary.domain_entries = summary.DeployCommand().Count();
            jsummary.traceroute = summary.dhi.Mode;
            jsummary.dns_name = summary.Name;
            // Storing the defaults back lets later calls with the same summary skip this lookup.
            if (summary.dhf == null) {
                summary.dhf = Seldevel.Settings.DisplaySettings.GetDefaults();
            }
            jsummary.level_warn = summary.dhf.LatencyLevelWarn;
            jsummary.level_critical = summary.dhf.LatencyLevelCritical;
            return jsummary;
        }
    }
}
