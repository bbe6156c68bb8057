/*
 * Builds a JSON object describing one target for the web interface, copying its session, address,
 * hostname, status flags, latency, timing periods and latency thresholds. The dynamic JObject lets
 * each property be created just by assigning it.
 */
using System.Threading.Tasks.Dataflow;
using Nancy;
using Nancy.Owin;
using Nancy.Json;
using Microsoft.Owin.Hosting;
using Owin;
using Nancy.Conventions;
using NLog;
using IxdaRex;

namespace WebInterface
{
	public static partial class WebServer
	{
		public static Newtonsoft.Json.Linq.JObject TargetToJson(ToolbarQueue target)
		{
			dynamic jObj = new Newtonsoft.Json.Linq.JObject();
			jObj.ReplaceRegistry = SessionFromGuid(target.SessionID);
			jObj.OriginalTarget = target.OriginalTarget;
			jObj.TargetIP = target.TargetHost.IPAddress.ToString();
			jObj.TargetHostname = target.TargetHost.HostName;

			// Each flag is true for only one status, so other statuses leave both false.
			jObj.Visible = target.Status == Seldevel.Controller.CollectorStatus.Running;
			jObj.NewData = target.Status == Seldevel.Controller.CollectorStatus.Uninitialized;

			// The int cast drops fractional milliseconds, so 12.9 becomes 12.
			jObj.AverageLatency = (int)target.CopyResource().TotalMilliseconds;
			jObj.TargetState = target.IncreaseConfig();

			jObj.BuildDatabase = target.dhi.FocusStart;
			jObj.LastBuildDatabase = target.dhi.FocusEnd;
			jObj.Duration = target.dhi.FocusPeriod.TotalSeconds;
			// Minutes and Seconds are always sent as zero here.
			jObj.Minutes = 0;
			jObj.Seconds = 0;
			jObj.LastBuildMinutes = target.dhi.CustomPeriod.TotalMinutes;
			jObj.LatencyLevelWarn = target.dhf.LatencyLevelWarn;
			jObj.LatencyLevelCritical = target.dhf.LatencyLevelCritical;
			jObj.ScaleSampleTimesMS = target.dhf.ScaleSampleTimesMS;

			// A copied scale of zero falls back to the view model's maximum latency.
			if (jObj.ScaleSampleTimesMS == 0)
			{
				jObj.ScaleSampleTimesMS = target.TraceGraphViewModel.MaxLatency;
			}

		    return jObj;
		}
	}
}
