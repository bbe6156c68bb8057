/*
 * Applies settings from a web request's query string to a ToolbarQueue, a PartitionInvoker, or
 * both. Each query key is checked on its own, in this order, so one request can change several
 * settings. For the column settings, the PartitionInvoker's ColDefs replace the ToolbarQueue's
 * when both objects are given.
 */
using System;
using System.Linq;
using Nancy;
using IxdaRex;

namespace WebInterface
{
	public static partial class WebServer
	{
		public static void ProcessRequest (ToolbarQueue target, PartitionInvoker summary, Request request)
		{
			// Keys are 1-based, so minInterval1 sets cols[0]. Values that fail to parse leave that
			// column unchanged.
			if (request.Query ["getMinInterval"] != null) {
				TextFileType cols = target != null ? target.ColDefs : null;
				if (summary != null) {
					cols = summary.ColDefs;
				}

				for (int i = 0; i < cols.Count; i++) {
					if (request.Query ["minInterval" + (i + 1)] != null) {
						float minVal;
						if (float.TryParse (request.Query ["minInterval" + (i + 1)], out minVal)) {
							cols [i].SizeAbility = minVal;
						}
					}
				}
			}

			if (request.Query ["getVisible"] != null) {
				TextFileType cols = target != null ? target.ColDefs : null;
				if (summary != null) {
					cols = summary.ColDefs;
				}

				for (int i = 0; i < cols.Count; i++) {
					// Only values that bool.TryParse accepts ("true" or "false", any case) change
					// visibility.
					if (request.Query ["pane" + (i + 1)] != null) {
						bool isVis;
						if (bool.TryParse (request.Query ["pane" + (i + 1)], out isVis)) {
							cols [i].Visible = isVis;
						}
					}
				}
			}

			// The value is in minutes, so getInt=15 gives a 15-minute FocusPeriod. Unlike the
			// column settings above, the target takes precedence over summary here.
			if (request.Query ["getInt"] != null) {
				int valInt;
				if (int.TryParse (request.Query ["getInt"], out valInt)) {
					if (target != null) {
						target.dhi.FocusPeriod = TimeSpan.FromMinutes (valInt);
					} else {
						summary.dhi.FocusPeriod = TimeSpan.FromMinutes (valInt);
					}
				}
			}

			if (request.Query ["getTraceInt"] != null && target != null) {
				int traceInt;
				if (int.TryParse (request.Query ["getTraceInt"], out traceInt)) {
					// The value is in milliseconds, so getTraceInt=500 gives a half-second sweep.
					TimeSpan newSweep = TimeSpan.FromMilliseconds (traceInt);
					target.EnableFunction (newSweep);
				}
			}

			if (request.Query ["getSort"] != null && summary != null) {
				string sortInfo = (string)request.Query ["getSort"];

				var indexes = summary.ColDefs;
				DomainTable col = indexes.IncreaseConfig (sortInfo);
				// A null result from IncreaseConfig means no column matched sortInfo, and no
				// command is sent.
				if (col != null) {
					summary.DeployCommand (col, true);
				}
			}
		}
	}
}
