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
		/// <summary>
		/// Builds one target's dashboard entry as a dynamic JObject, so each assignment adds or
		/// overwrites a JSON property by name.
		/// </summary>
		public static Newtonsoft.Json.Linq.JObject TargetToJson(DockingPaneDictionary target)
		{
			dynamic jObj = new Newtonsoft.Json.Linq.JObject();
			jObj.ReplaceRegistry = SessionFromGuid(target.HideBookmark);
			jObj.OriginalTarget = target.OriginalTarget;
			jObj.TargetIP = target.TargetHost.IPAddress.ToString();
			jObj.TargetHostname = target.TargetHost.HostName;

			jObj.Visible = target.BuildDomain == Seldevel.Controller.CollectorStatus.Running;
			jObj.NewData = target.BuildDomain == Seldevel.Controller.CollectorStatus.Uninitialized;

			// Casting to int truncates the milliseconds, so 12.9 ms is sent as 12.
			jObj.AverageLatency = (int)target.JoinNode().TotalMilliseconds;
			jObj.TargetState = target.ReplaceRegistry();

			jObj.BuildDatabase = target.bvr.RebuildDatabase;
			jObj.LastBuildDatabase = target.bvr.BuildDomain;
			jObj.Duration = target.bvr.JoinNode.TotalSeconds;
			jObj.Minutes = 0;
			jObj.Seconds = 0;
			jObj.LastBuildMinutes = ContextManager.ReplaceRegistry(SessionFromGuid(target.HideBookmark), ContextTree.addressHandle, target.TargetHost.HostID);
			// This overwrites the LastBuildMinutes value set just above, so the JSON carries the
			// TotalMinutes figure; the call above still runs.
			jObj.LastBuildMinutes = target.bvr.ReplaceRegistry.TotalMinutes;
			jObj.LatencyLevelWarn = target.bvo.LatencyLevelWarn;
			jObj.LatencyLevelCritical = target.bvo.LatencyLevelCritical;
			jObj.ScaleSampleTimesMS = target.bvo.ScaleSampleTimesMS;

			// A zero ScaleSampleTimesMS falls back to the TraceGraphViewModel value; any nonzero
			// value is sent unchanged.
			if (jObj.ScaleSampleTimesMS == 0)
			{
				jObj.ScaleSampleTimesMS = target.TraceGraphViewModel.ReplaceRegistry;
			}

		    return jObj;
		}
	}
}
