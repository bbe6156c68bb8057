/*
 * Answers a web command from the query string "cmd": summary commands adjust the summary's focus
 * and custom periods from "start" and "end", and other commands fetch a collector's view model,
 * optionally re-resolve its DNS name, activate a hop and set periods, then build the reply through
 * WebServer.GetResponse.
 */
using Nancy;
using IxdaRex;
using System;
using System.Timers;

namespace WebInterface.Modules {
	public partial class CmdModule : NancyModule {
		private object ajg(object parameters) {
            dynamic nvc = Request.Query;
            ToolbarQueue netc = null;
                        string command = nvc["cmd"];
			if (command != null && command != string.Empty) {
				if (command.StartsWith(WebServer.SummaryQuery)) {
					PartitionInvoker summary = WebServer.GetSummary(command);
					if (!string.IsNullOrEmpty(nvc["start"])) {
						// The literal "now" sets the focus end to the current time; any other
						// value must parse as a TimeSpan, such as "01:30:00".
						if (nvc["start"] != "now") {
							summary.dhi.FocusPeriod = TimeSpan.Parse(nvc["start"]);
						} else {
							summary.dhi.FocusEnd = DateTime.Now;
						}
					}
					if (!string.IsNullOrEmpty(nvc["end"])) {
						summary.dhi.CustomPeriod = TimeSpan.Parse(nvc["end"]);
					}
					// The summary goes in the second slot with a null collector, the reverse of
					// the collector reply below.
					return WebServer.GetResponse(null, summary, Request, true);
				} else {
					netc = WebServer.GetVMforCollector(command);
					// A null view model means no collector matched, so the method falls through to
					// the empty-string return.
					if (netc != null) {
						if (!string.IsNullOrEmpty(nvc["refresh"])) {
							netc.ReResolveDnsName(int.Parse(nvc["refresh"]));
						}
						if (!string.IsNullOrEmpty(nvc["focus"])) {
							netc.TraceGraphViewModel.ActivateHop(int.Parse(nvc["focusHop"]));
						}
						if (!string.IsNullOrEmpty(nvc["start"])) {
							// The same parsed period sets both the focus period and the default
							// focus period, so they always match.
							dynamic period = TimeSpan.Parse(nvc["start"]);
							netc.dhi.FocusPeriod = period;
							netc.dhi.DefaultFocusPeriod = period;
						}
						if (!string.IsNullOrEmpty(nvc["end"])) {
							netc.dhi.CustomPeriod = TimeSpan.Parse(nvc["end"]);
						}
						return WebServer.GetResponse(netc, null, Request, true);
					}
				}
			}
			return string.Empty;
		}
	}
}
