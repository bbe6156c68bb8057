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
        /// <summary>
        /// Builds the browser's JSON for one target, keyed by the field names the web page reads;
        /// renaming a key breaks the page without any compile error.
        /// </summary>
        public static JObject SummaryToJson(SelectionDesigner summary) {
            dynamic jsummary = new JObject();
            jsummary.build_domain = summary.TargetName;
            jsummary.ask_learn = !summary.Hidden;
            jsummary.interval_secs = summary.Trace.Interval.TotalMinutes;
            jsummary.domain_updated = string.Format("{0}", SessionFromGuid(summary.SessionId));
            // Start and end times are sent only for active targets, so the browser must handle
            // both keys being absent.
            if (summary.IsActive) {
                jsummary.domain_time = summary.Trace.StartTime;
                jsummary.domain_build_enabled = summary.Trace.EndTime;
            }
            jsummary.domain_response_time = summary.Trace.ResponseTime.TotalSeconds;
            jsummary.domain_entries = summary.GetHops().Count();
            jsummary.traceroute = summary.Focus;
            jsummary.dns_name = summary.GetDisplayName();
            // Fills in default display settings on the summary itself, so later callers see them
            // too.
            if (summary.DisplaySettings == null) {
                summary.DisplaySettings = Seldevel.Settings.DisplaySettings.GetDefaults();
            }
            jsummary.level_warn = summary.DisplaySettings.LatencyLevelWarn;
            jsummary.level_critical = summary.DisplaySettings.LatencyLevelCritical;
            return jsummary;
        }
    }
}
