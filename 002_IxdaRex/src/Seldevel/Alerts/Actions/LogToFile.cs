using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.IO;
using System.Text;
using IxdaRex;
using LocalizationResources;
using Seldevel.Common;
using Seldevel.Model;
using Seldevel.Settings;
using NLog;
using Newtonsoft.Json.Linq;

namespace Seldevel.Alerts.Actions
{
	/// <summary>
	/// An alert action which writes the results for each individual trace to a file using a Mustache.NET template.
	/// </summary>
	public class LogToFile : AlertAction
	{
		/// <summary>
		/// One hop of the traced route as exposed to the entry template.
		/// </summary>
		private class RouteHost
		{
			public int Hop { get; set; }
			public string IPAddress { get; set; }
			public string Hostname { get; set; }
		}

		/// <summary>
		/// Template data for one trace: the default alert fields plus route, per-hop latencies and
		/// the route-change flag.
		/// </summary>
		private class LogTemplateDataSource : AlertTemplateDataSource
		{
			public List<RouteHost> Route {
				get; private set;
			} = new List<RouteHost>();
			public List<string> HopLatencies {
				get; private set;
			} = new List<string>();

			// Specific to the LogToFile alert action:
			public bool RouteChanged { get; set; }

			public DateTime TraceStarted { get; set; }
		}

		/// <summary>
		/// Trace numbers that an alert has triggered but whose trace has not completed yet; guarded
		/// by locking the list itself.
		/// </summary>
		private List<long> _triggeredSampleSets = new List<long> ();
		private ManualResetEvent waitEvent = new ManualResetEvent(false);
		/// <summary>
		/// Starts at -1 so the first written trace normally reports RouteChanged and prints its
		/// route.
		/// </summary>
		private int lastRouteID = -1;

		/// <summary>
		/// Initializes a new instance of the <see cref="Seldevel.Alerts.Actions.LogToFile"/> class.
		/// </summary>
		public LogToFile()
		{
		}

		/// <summary>
		/// Gets the type ID of the action.
		/// </summary>
		/// <value>The type ID.</value>
		public override string TypeID {
			get {
				return Strings.AlertActionLogToFileTypeID;
			}
		}

		/// <summary>
		/// Gets the type name of the action.
		/// </summary>
		/// <value>The name of the type.</value>
		public override string TypeName {
			get {
				return Strings.AlertActionLogToFileTypeName;
			}
		}

		/// <summary>
		/// The absolute path to the file to write the results to.
		/// </summary>
		/// <value>The log file.</value>
		[Setting]
		public string LogFile { get; set; }

		/// <summary>
		/// The Mustache.NET template text to be written to the log file for each individual trace.
		/// </summary>
		/// <value>The template.</value>
		[Setting ("{{#if RouteChanged}}\n\t{{#each Route}}\n\t{{Hop}}\t{{IPAddress}}\t{{Hostname}}{{/each}}\n\n{{/if}}{{Now}},\t{{#each HopLatencies}}{{this}},\t{{/each}}", ProductOS.NotSpecified, true)]
		public string EntryTemplate { get; set; }

		/// <summary>
		/// The default file name for the log file (used when the absolute path provided is a directory).
		/// </summary>
		[Setting ("{{Host.PreferredName}}", ProductOS.NotSpecified, true)]
		public string DefaultLogFileName { get; set; }

		/// <summary>
		/// Assumes Collector is a ToolboxStream; any other type gives a null reference here.
		/// </summary>
		protected override void PerformStart ()
		{
			(Collector as ToolboxStream).TraceCompleted += HardCollector_TraceCompleteEvent;
		}

		protected override void PerformStop ()
		{
			(Collector as ToolboxStream).TraceCompleted -= HardCollector_TraceCompleteEvent;
		}

		private string GetTemplatedFilePath (AlertTemplateDataSource dataSource)
		{
			// The path itself is a template, so one action can write to a different file per host.
			string renderedLogFilePath = RenderTemplateFilePath (LogFile, dataSource, null);
			string normalized = ActivatorStream.IncreaseConfig (renderedLogFilePath, null, true);
			// Creates the parent directory on every call; doing this for an existing directory is
			// harmless.
			System.IO.DirectoryInfo logFileDir = System.IO.Directory.CreateDirectory (Path.GetDirectoryName (normalized));
			return normalized;
		}

		private IEnumerable<string> GetTemplatedEntryLines (LogTemplateDataSource dataSource)
		{
			string rendered = RenderTemplate (EntryTemplate, dataSource);
			// Splitting on both '\n' and '\r' turns a CRLF into an extra empty line in the output.
			return rendered.Split (new char[] { '\n', '\r' });
		}

		private void AddTraceDataToTemplateSource (LogTemplateDataSource dataSource, ActivityTree sampleSet)
		{
			dataSource.TraceStarted = sampleSet.TraceDatime;
			foreach (var h in sampleSet.Route.Hosts) {
				dataSource.Route.Add (new RouteHost {
					Hop = h.Key,
					Hostname = h.Value.PreferredName,
					IPAddress = h.Value.IPAddress.Equals (IPAddress.None) ? "*" : h.Value.IPAddress.ToString()
				});
			}

			foreach (var h in sampleSet.HostLatencies) {
				// Negative latencies are codes: a timeout gives "TIMEOUT" and any other negative
				// value the error text. For example 12.3456 ms is written as 12.35.
				if (h.Value >= 0) {
					dataSource.HopLatencies.Add (Math.Round (h.Value, 2).ToString ());
				} else if (GroupLoader.RebuildControl (h.Value)) {
					dataSource.HopLatencies.Add ("TIMEOUT");
				} else {
					dataSource.HopLatencies.Add (Strings.Error);
				}
			}
		}
		
		private LogTemplateDataSource CreateLogTemplateDataSource (ActivityTree sampleSet)
		{
			AlertTemplateDataSource defaultDataSource = CreateDefaultTemplateDataSource ();
			LogTemplateDataSource dataSource = new LogTemplateDataSource () {
				AlertAction = defaultDataSource.AlertAction,
				Collector = defaultDataSource.Collector,
				Host = defaultDataSource.Host,
				AlertName = defaultDataSource.AlertName
			};

			// With no trace data, Route and HopLatencies stay empty and the template renders only
			// its default fields.
			if (sampleSet != null) {
				AddTraceDataToTemplateSource (dataSource, sampleSet);
			}

			return dataSource;
		}

		public override string PerformTestAlert ()
		{
			JObject result = new JObject ();
			ToolboxStream collector = Collector as ToolboxStream;
			if (collector == null) {
				throw new Exception (Strings.LogToFileTestAlertDataNotAvailableMessage);
			}
			// Scans from the newest trace back and uses the most recent complete one, or null if
			// none is complete.
			var traceSet = collector.Entities.SampleSets.Values.Reverse ().FirstOrDefault (t => t.IsComplete);
			LogTemplateDataSource dataSource = CreateLogTemplateDataSource(traceSet);
			dataSource.RouteChanged = true; // for test alert, we purposefully set this to true so that they can see the route contents
		
			try {
				var filePath = GetTemplatedFilePath (dataSource);
				var entryLines = GetTemplatedEntryLines (dataSource);
				result [Strings.PathText] = filePath;
				result [Strings.TextValue] = string.Join (Environment.NewLine, entryLines);
				List<string> plainText = new List<string> (entryLines);
				// Test output starts with an extra marker line so it can be told apart from real
				// entries in the same file.
				plainText.Insert (0, Strings.ResourceStreamLocation);
				System.IO.File.AppendAllLines(filePath, plainText, Encoding.UTF8);
			} catch (Exception e) {
				result [Strings.ErrorValue] = e.Message;
			}
			
			return result.ToString ();
		}
		
		public override void PerformAction (FileDictionary state, bool didChange, ITraceEventArgs traceEventArgs)
		{
			// If the trace has already completed, the entry is written now. Otherwise its number
			// is queued and the entry is written when the completion event arrives.
			if (traceEventArgs.TraceComplete) {
				WriteLogEntry (traceEventArgs);
			} else {
				// Use a lock to ensure thread safety, that may otherwise be violated if the HardCollector fires the event between Remove and Add
				lock (_triggeredSampleSets) {
					// Remove before Add keeps each trace number in the list at most once.
					_triggeredSampleSets.Remove (traceEventArgs.TraceNumber);
					_triggeredSampleSets.Add (traceEventArgs.TraceNumber);
				}
			}

			LastPerformResultDescription = string.Format (Strings.TemplateWillBeWrittenToFilePathParameterizedFormat , GetTemplatedFilePath (CreateDefaultTemplateDataSource ()));
		}

		void HardCollector_TraceCompleteEvent (ITraceEventArgs traceEventArgs)
		{
			// Use a lock to ensure thread safety, that may otherwise be violated if the HardCollector fires the event between Remove and Add
			lock (_triggeredSampleSets) {
				// Remove returns false for traces that no alert triggered, so the list shrinks
				// only through completions.
				if (!_triggeredSampleSets.Remove (traceEventArgs.TraceNumber)) {
					// This is a trace completion event we don't care about -- we only want ones that are also triggered by an alert
					return;
				}
			}
			WriteLogEntry (traceEventArgs);
		}
		
		private void WriteLogEntry (ITraceEventArgs traceEventArgs)
		{
			var sampleSet = (Collector as ToolboxStream).Entities.SampleSets.Values.Reverse ().
				FirstOrDefault (t => t.TraceNumber == traceEventArgs.TraceNumber);

			LogTemplateDataSource dataSource = CreateLogTemplateDataSource(sampleSet);
			if (sampleSet != null) {
				// Compares against the route of the last trace written by this action instance,
				// not the previous trace collected.
				dataSource.RouteChanged = sampleSet.Route.RouteId != lastRouteID;
				lastRouteID = sampleSet.Route.RouteId;
			}

			var filePath = GetTemplatedFilePath (dataSource);
			var entryLines = GetTemplatedEntryLines (dataSource);

			Exception writeException = null;
			bool didWrite = false;
			// Up to three append attempts about 15 ms apart; the event is never set, so WaitOne
			// acts only as a sleep.
			for (int i = 0; i < 3; i++) {
				try {
					System.IO.File.AppendAllLines (filePath, entryLines, Encoding.UTF8);
					didWrite = true;
					break;
				} catch (Exception e) {
					writeException = e;
					// On exception retry up to three times with a delay between each.  If we can't write to the file, we'll alert to the UI of the problem.
					bool didSignal = waitEvent.WaitOne (15);
				}
			}

			// The exception is raised only after every attempt has failed; if any attempt
			// succeeds, the earlier errors are dropped.
			if (!didWrite && writeException != null) {
				TriggerContextException (writeException);
			}
		}
	}
}
