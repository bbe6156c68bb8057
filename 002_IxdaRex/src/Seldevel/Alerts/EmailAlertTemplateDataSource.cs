/*
 * Extends the alert template data with a HistoryData block for emails, showing recent trace
 * latencies per route hop as HTML tables or fixed-width text. BuildDataSource takes the newest
 * sample's route as the set of columns, fetches the traces to show, and turns each trace into a
 * row of per-hop latency strings. HistoryData then renders that data set in the form chosen by
 * IsHtml.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using IxdaRex;
using Seldevel.Model;

namespace Seldevel.Alerts
{
    /// <summary>
    /// Contains the data that can be placed within an alert template.
    /// </summary>
    public class EmailAlertTemplateDataSource : AlertTemplateDataSource
    {
        /// <summary>
        /// Holds everything one HistoryData rendering needs, built fresh by BuildDataSource on each
        /// access.
        /// </summary>
        private struct HistoryDataSet
        {
            public IxdaRex.ToolboxStream Collector;
            public IxdaRex.ActivityTree LastSample;
            public RouteHosts RouteHosts;
            public List<TraceForDisplay> TracesForDisplay;
        }

        /// <summary>
        /// One display row: a timestamp plus one latency string per route hop, in the column order
        /// of the route hosts used to build it.
        /// </summary>
        private class TraceForDisplay
        {
            public TraceForDisplay(DateTime timeStamp)
            {
                this.TimeStamp = timeStamp;
                this.LatencyValues = new List<string>();
            }

            public DateTime TimeStamp { get; }

            public List<string> LatencyValues { get; }

            public string ToPrintString()
            {
                StringBuilder result = new StringBuilder();

                // The invariant culture formats the local time as MM/dd/yyyy HH:mm:ss, which is 19
                // characters, so padding to 21 leaves a two-space gap. Each value gets a
                // 4-character column, so a value of four or more characters runs into the next
                // one.
                result.Append(TimeStamp.ToLocalTime().ToString(CultureInfo.InvariantCulture).PadRight(21, ' '));

                foreach (string latValue in LatencyValues)
                {
                    result.Append(latValue.PadRight(4, ' '));
                }

                return result.ToString();
            }

            public string ToHtml()
            {
                StringBuilder result = new StringBuilder();

                result.AppendLine("    <tr>");

                result.AppendLine($"        <td>{TimeStamp.ToLocalTime().ToString(CultureInfo.InvariantCulture)}</td>");

                foreach (var latValue in LatencyValues)
                {
                    result.AppendLine($"        <td>{latValue}</td>");
                }

                result.AppendLine("    </tr>");

                return result.ToString();
            }

            public string TracesTextHeader()
            {
                StringBuilder result = new StringBuilder();

                result.Append("Time".PadRight(21, ' '));

                // Numbers the columns 1 to N with the same widths as ToPrintString, so the header
                // lines up with the rows.
                for (int i = 1; i <= LatencyValues.Count; i++)
                {
                    result.Append(i.ToString().PadRight(4, ' '));
                }

                return result.ToString();
            }

            public string TracesHtmlHeader()
            {
                StringBuilder result = new StringBuilder();

                result.AppendLine("    <tr>");

                // This cell heads the timestamp column, and the numbered cells after it head the
                // per-hop latency cells written by ToHtml.
                result.Append("        <th>Radius (mS)</th>");

                for (int i = 1; i <= LatencyValues.Count; i++)
                {
                    result.Append($"        <th>{i}</th>");
                }

                result.AppendLine("    </tr>");
                return result.ToString();
            }
        }

        /// <summary>
        /// ConfigData must be non-null. When SecondsToExamine is present it must parse as an int;
        /// when it is absent, the look-back defaults to 3600. A stored 600 gives an
        /// AlertConditionQuantity of 600.
        /// </summary>
        public EmailAlertTemplateDataSource(AlertConditionConfig alertConditionConfig)
        {
            AlertConditionType = alertConditionConfig.ConditionType;

            int quantity = 3600; //Seconds
            if (alertConditionConfig.ConfigData["SecondsToExamine"] != null)
            {
                quantity = int.Parse(alertConditionConfig.ConfigData["SecondsToExamine"].ToString());
            }

            AlertConditionQuantity = quantity;
        }

        public bool IsHtml { get; set;}

        public string AlertConditionType { get; }

        public int AlertConditionQuantity { get; }

        public string HistoryData
        {
            get
            {
                // Each read rebuilds the data from the collector, so repeated reads can differ.
                if (IsHtml)
                {
                    return HtmlHistoryData();
                }
                else
                {
                    return TextHistoryData();
                }
            }
        }

        /// <summary>
        /// Copies the shared fields of a base data source and defaults to HTML output.
        /// DestinationHost and ConfigName follow automatically because they derive from the copied
        /// Collector.
        /// </summary>
        public static EmailAlertTemplateDataSource Create(AlertTemplateDataSource defaultSource, AlertConditionConfig alertConditionConfig)
        {
            return new EmailAlertTemplateDataSource(alertConditionConfig)
            {
                AlertAction = defaultSource.AlertAction,
                Collector = defaultSource.Collector,
                Host = defaultSource.Host,
                AlertName = defaultSource.AlertName,
                IsHtml = true,
            };
        }

        private string HtmlHistoryData()
        {
            StringBuilder historyBuilder = new StringBuilder();
            HistoryDataSet historyDataSet = BuildDataSource();

            // The order matters: styles come first, then the heading, the hop table and the trace
            // table.
            AddHtmlTableStyles(ref historyBuilder);
            AddHtmlHeader(ref historyBuilder);
            AddHtmlRouteTable(ref historyBuilder, historyDataSet);
            AddHtmlTraceData(ref historyBuilder, historyDataSet);

            return historyBuilder.ToString();
        }

        private string TextHistoryData()
        {
            StringBuilder historyBuilder = new StringBuilder();
            HistoryDataSet historyDataSet = BuildDataSource();

            historyBuilder.AppendLine("Hosts:");
            foreach (var host in historyDataSet.RouteHosts)
            {
                historyBuilder.Append(host.Key.ToString().PadRight(4, ' '));
                historyBuilder.Append(host.Value.IPAddress.ToString().PadRight(16, ' '));
                historyBuilder.AppendLine(host.Value.HostName);
            }
            historyBuilder.AppendLine();

            // First() throws InvalidOperationException when no traces were found, whereas the HTML
            // path just leaves out the trace table.
            historyBuilder.AppendLine(historyDataSet.TracesForDisplay.First().TracesTextHeader());
            foreach (TraceForDisplay trace in historyDataSet.TracesForDisplay)
            {
                historyBuilder.AppendLine(trace.ToPrintString());
            }

            return historyBuilder.ToString();
        }


        private IEnumerable<ActivityTree> GetTraceDataFromCollector(IxdaRex.ToolboxStream collector)
        {
            // The compared value is the same string that LatencyOverTimeCondition returns as
            // TypeID. For that type, the quantity is a look-back in seconds turned into a tick
            // range, so 3600 covers the last hour of UTC. Other types pass the quantity to the
            // other IncreaseConfig overload. A null collector yields null.
            if (this.AlertConditionType.Equals(IxdaRex.BuilderResolver.IncreaseConfig(79463)))
            {
                // If it's a LatencyOverTime condition, we use SecondsToExamine.
                DateTime now = System.DateTime.UtcNow;

                FunctionHelper logRange = new FunctionHelper();
                logRange.Start = now.AddSeconds(this.AlertConditionQuantity * -1).Ticks;
                logRange.End = now.Ticks;

                return collector?.IncreaseConfig(logRange);
            }
            else
            {
                return collector?.IncreaseConfig(this.AlertConditionQuantity);
            }
        }

        private static void AddHtmlTraceData(ref StringBuilder buffer, HistoryDataSet dataSource)
        {
            // With no rows there is no column count, so the whole trace table is left out.
            if ((dataSource.TracesForDisplay == null) || (dataSource.TracesForDisplay.Count == 0))
            {
                return;
            }

            buffer.AppendLine("<table class=\"trace-table\">");

            // Every row has the same number of latency values, one per route host, so the first
            // row's count sizes the header.
            buffer.AppendLine(dataSource.TracesForDisplay.First().TracesHtmlHeader());

            foreach (TraceForDisplay trace in dataSource.TracesForDisplay)
            {
                buffer.AppendLine(trace.ToHtml());
            }

            buffer.AppendLine("</table>");
        }

        private static void AddHtmlRouteTable(ref StringBuilder buffer, HistoryDataSet dataSource)
        {
            if (dataSource.RouteHosts != null)
            {
                buffer.AppendLine("<table class=\"host-table\">");

                buffer.AppendLine("    <tr>");
                buffer.AppendLine("        <th>Hop #</th>");
                buffer.AppendLine("        <th>IP Address</th>");
                buffer.AppendLine("        <th>Hostname</th>");
                buffer.AppendLine("    </tr>");

                // Rows come from LastSample's route hosts, and host names are HTML-encoded before
                // they go into the markup.
                foreach (var host in dataSource.LastSample.Route.Hosts)
                {
                    buffer.AppendLine($"    <tr><td>{host.Key}</td><td>{IxdaRex.PackageResolver.dyi(host.Value.IPAddress)}</td><td>{WebUtility.HtmlEncode(host.Value.PreferredName)}</td></tr>");
                }
            }

            buffer.AppendLine("</table>");
        }

        private static void AddHtmlHeader(ref StringBuilder buffer)
        {
            buffer.AppendLine("<h2>Traceroute Data</h2>");
        }

        private static void AddHtmlTableStyles(ref StringBuilder buffer)
        {
            buffer.AppendLine("<style>");
            buffer.AppendLine("    caption, td, th { border: 1px solid black; }");
            buffer.AppendLine("    table { border-collapse: collapse; width: 100%;}");
            buffer.AppendLine("    td {text-align: center;}");
            buffer.AppendLine("</style>");
        }

        /// <summary>
        /// The columns are fixed by routeHosts, which come from the newest sample. Each older trace
        /// is matched to them by host value rather than hop number, so a host that moved to another
        /// hop still lines up.
        /// </summary>
        private List<TraceForDisplay> BuildTracesForDisplay(RouteHosts routeHosts, IEnumerable<IxdaRex.ActivityTree> rawTraces)
        {
            List<TraceForDisplay> result = new List<TraceForDisplay>();

            foreach (IxdaRex.ActivityTree sample in rawTraces)
            {
                DateTime timeRecorded = sample.TraceDatime;
                TraceForDisplay thisTrace = new TraceForDisplay(timeRecorded);

                foreach (var host in routeHosts)
                {
                    var mapping = sample.Route.Hosts.FirstOrDefault(s => host.Value.Equals(s.Value));
                    string valueToAdd;
                    // FirstOrDefault returns the default pair when no hop in this trace has that
                    // host, and that case gets a placeholder string instead of a latency.
                    if (mapping.Equals(default(KeyValuePair<ushort, IxdaRex.EditorScope>)))
                    {
                        valueToAdd = IxdaRex.BuilderResolver.IncreaseConfig(74833);
                    }
                    else
                    {
                        float latency = sample.HostLatencies[mapping.Key];
                        // Negative latencies get a different placeholder. Other values are rounded
                        // to whole milliseconds, so 12.6 becomes "13".
                        valueToAdd = latency < 0 ? IxdaRex.BuilderResolver.IncreaseConfig(215) : Math.Round(latency, 0).ToString(CultureInfo.InvariantCulture);
                    }
                    thisTrace.LatencyValues.Add(valueToAdd);
                }

                result.Add(thisTrace);
            }

            return result;
        }


        private HistoryDataSet BuildDataSource()
        {
            var collector = IxdaRex.AspectAttribute.IncreaseConfig(Collector);
            // The newest sample, taken from the end of SampleSets, supplies the route whose hosts
            // become the columns. AssemblyFactory.managerMap is used when the collector has no
            // samples, and LineResolver.managerMap is used when lastSample is null.
            var lastSample = collector?.Entities.SampleSets.Values.Reverse().FirstOrDefault() ?? IxdaRex.AssemblyFactory.managerMap;
            var routeHosts = lastSample?.Route.Hosts ?? IxdaRex.LineResolver.managerMap;
            var samplesToInclude = GetTraceDataFromCollector(collector);

            return new HistoryDataSet
            {
                Collector = collector,
                LastSample = lastSample,
                RouteHosts = routeHosts,
                TracesForDisplay = BuildTracesForDisplay(routeHosts, samplesToInclude)
            };
        }
    }
}
