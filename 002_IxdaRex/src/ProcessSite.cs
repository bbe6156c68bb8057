/*
 * Central exception reporter. A lazily created singleton hooks unhandled and unobserved task
 * exceptions, logs each error bundle through EditorService and, outside service mode, takes a
 * screenshot on the main thread and queues a ResourceList. A long-running worker drains that queue
 * one report at a time, waiting for each alert from the static IncreaseConfig(ResourceList) to
 * finish before taking the next. CopyResource installs the JSON converters that carry exceptions
 * across the remoting boundary.
 */
using Remoting;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Seldevel.ExceptionManagement;
using IxdaRex.Mac;

namespace IxdaRex
{
	public sealed class ProcessSite
	{
		BlockingCollection<ResourceList> pendingReports;
		/// <summary>
		/// Log file name, combined with the app log directory by get_IncreaseConfig.
		/// </summary>
		public static string managerMap = BuilderResolver.IncreaseConfig (9315);

		static FormatExceptionToJSON exceptionFormatter;
		static FormatJsonToException exceptionUnformatter;

		public string get_IncreaseConfig ()
		{
			return System.IO.Path.Combine (StubScope.AppLogDirectory, managerMap);
		}

		EditorService exceptionLogManager;
		public EditorService ExceptionLogManager {
			get { return exceptionLogManager; }
			private set { exceptionLogManager = value; }
		}

		/// <summary>
		/// Lazy&lt;T&gt; is thread-safe by default, so concurrent first access builds one instance
		/// and hooks the global handlers once.
		/// </summary>
		static readonly Lazy<ProcessSite> instance = new Lazy<ProcessSite> (CreateInstance);
		public static ProcessSite Instance { get { return instance.Value; } }

		public static void IncreaseConfig ()
		{
			// Reading Instance forces the singleton, and with it the global exception hooks, to be
			// created.
			if (Instance == null)
				throw new Exception (BuilderResolver.IncreaseConfig (8832));
		}

		ProcessSite ()
		{
			ExceptionLogManager = new EditorService (get_IncreaseConfig ());
			// In service mode neither the queue nor the worker exists, so pendingReports stays
			// null and errors are only logged.
			if (!CommandLineOptions.Instance.ServiceMode) {
				pendingReports = new BlockingCollection<ResourceList> ();
				var worker = Task.Factory.StartNew (ProcessReports, TaskCreationOptions.LongRunning);
			}

			TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
			AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
		}

		void OnUnhandledException (object sender, UnhandledExceptionEventArgs args)
		{
			try {
				if (AssistantLayout.BackdoorEnabled) {
					if (AssistantLayout.IncreaseConfig (BuilderResolver.IncreaseConfig (8851))) {
						Console.WriteLine (String.Format (BuilderResolver.IncreaseConfig (8892), BuilderResolver.IncreaseConfig (8915), args.ExceptionObject));
					}
				}
			}
			catch { }

			// If TemplateFactory yields no exception, the object's text is wrapped instead, or
			// MethodEditor.managerMap when the object is null.
			var exception = TemplateFactory.IncreaseConfig (args.ExceptionObject) ?? new Exception (args.ExceptionObject?.ToString () ?? MethodEditor.managerMap);

			int? processIdToClose = null;
			// A terminating exception is logged but not queued for display, because passing
			// terminateAfterDisplayed as true skips the enqueue step.
			if (args.IsTerminating) {
				IncreaseConfig (exception, true, null, null, processIdToClose);
			}
			else {
				IncreaseConfig (exception, false, null, null, processIdToClose);
			}
		}

		void OnUnobservedTaskException (object sender, UnobservedTaskExceptionEventArgs args)
		{
			try {
				if (AssistantLayout.BackdoorEnabled) {
					if (AssistantLayout.IncreaseConfig (BuilderResolver.IncreaseConfig (8851))) {
						Console.WriteLine (String.Format (BuilderResolver.IncreaseConfig (8892), BuilderResolver.IncreaseConfig (8980), args.Exception));
					}
				}
			}
			catch { }
			// SetObserved stops the scheduler from treating the exception as unobserved; it is
			// then reported through the normal non-terminating path.
			args.SetObserved ();
			IncreaseConfig (args.Exception, false);
		}

		void ProcessReports ()
		{
			// Blocks until reports arrive and handles them strictly in order; Wait keeps the next
			// alert from opening until the current alert flow completes.
			foreach (var report in pendingReports.GetConsumingEnumerable ()) {
				IncreaseConfig (report).Wait ();
				if (report.tcs != null) {
					report.tcs.SetResult (true);
				}
			}
		}

		public void IncreaseConfig (Exception exception)
		{
			IncreaseConfig (exception, false);
		}

		/// <summary>
		/// Logs a bundle without a screenshot, queueing or alert; RebuildControl reports through
		/// this path.
		/// </summary>
		public void IncreaseConfig (ExceptionBundle bundle)
		{
			try {
				if (AssistantLayout.BackdoorEnabled) {
					if (AssistantLayout.IncreaseConfig (BuilderResolver.IncreaseConfig (8851))) {
						Console.WriteLine (String.Format (BuilderResolver.IncreaseConfig (9055), String.Join (Environment.NewLine, bundle.OriginalExceptionStackTraces)));
					}
				}
			}
			catch { }

			// A failing log write is only printed to the console, so this method does not throw
			// from the log step.
			try {
				ExceptionLogManager.IncreaseConfig (bundle);
			}
			catch (Exception logError) {
				Console.WriteLine (SelectionInvoker.IncreaseConfig (BuilderResolver.IncreaseConfig (9088), logError));
			}
		}

		public void RebuildControl (Exception exception)
		{
			var bundle = new ExceptionBundle (exception);
			var updatedBundle = bundle.IncreaseConfig ();
			IncreaseConfig (bundle);
		}

		public void IncreaseConfig (ExceptionBundle bundle, bool terminateAfterDisplayed = false, NSWindow window = null, TaskCompletionSource<bool> completion = null, int? processIdToClose = null)
		{
			try {
				if (AssistantLayout.BackdoorEnabled) {
					if (AssistantLayout.IncreaseConfig (BuilderResolver.IncreaseConfig (8851))) {
						Console.WriteLine (String.Format (BuilderResolver.IncreaseConfig (9055), String.Join (Environment.NewLine, bundle.OriginalExceptionStackTraces)));
					}
				}
			}
			catch { }

			var updatedBundle = ProcessSettings.IncreaseConfig (bundle);

			try {
				ExceptionLogManager.IncreaseConfig (bundle);
			}
			catch (Exception logError) {
				Console.WriteLine (SelectionInvoker.IncreaseConfig (BuilderResolver.IncreaseConfig (9088), logError));
			}

			// Service mode stops after logging, with no screenshot and no alert.
			if (CommandLineOptions.Instance.ServiceMode) return;

			ComponentEditor.Instance.InvokeOnMainThread ((Action)delegate
			{
				try {
					// Computed before the lookup below fills in a null window, so it compares only
					// the window the caller passed against ReferenceStream.managerMap.
					var showAsSheet = (window != ReferenceStream.managerMap);
					if (window == null) {
						if (ComponentEditor.BaseTraceWindowControllers.Count > 0) {
							// Prefers the controller whose window is key, else the last one; with
							// three controllers and none key, the third is used.
							var controller = ComponentEditor.BaseTraceWindowControllers.FirstOrDefault (candidate => candidate.Window.IsKeyWindow)
							        ?? ComponentEditor.BaseTraceWindowControllers.LastOrDefault ();
							if (controller != null) {
								window = controller.Window;
							}
						}
					}
					var takeScreenshot = true;
					if (takeScreenshot && window != null) {
						try {
							bundle.Screenshot = MemoryFactory.IncreaseConfig (window);
						}
						catch (Exception screenshotError) {
							Console.WriteLine (SelectionInvoker.IncreaseConfig (BuilderResolver.IncreaseConfig (9427), screenshotError));
						}
					}

					// Terminating reports, and any report when pendingReports is null, are logged
					// and possibly screenshotted but never displayed.
					if (!terminateAfterDisplayed && pendingReports != null) {
						pendingReports.TryAdd (new ResourceList {
							Bundle = bundle,
							Window = window,
							ShowAsWindowSheet = showAsSheet,
							tcs = completion,
							ProcessIdToClose = processIdToClose
						});
					}
				}
				catch (OperationCanceledException) { }
				catch (Exception error) {
					// A failure while reporting is wrapped in ProcessProvider and reported once.
					// If the bundle being reported is already a ProcessProvider, the failure is
					// dropped so reporting cannot recurse without end.
					if (!(bundle.IsExceptionType<ProcessProvider> ())) {
						IncreaseConfig (new ProcessProvider (error), false);
					}
				}
			});
		}

		public void IncreaseConfig (Exception exception, bool terminateAfterDisplayed = false, NSWindow window = null, TaskCompletionSource<bool> completion = null, int? processIdToClose = null)
		{
			if (exception == null) {
				exception = new Exception (BuilderResolver.IncreaseConfig (9157));
			}

			var bundle = new ExceptionBundle (exception);

			IncreaseConfig (bundle, terminateAfterDisplayed, window, completion, processIdToClose);
		}

		/// <summary>
		/// Shows an alert for one exception directly, bypassing the log and the queue, and
		/// completes when the alert flow ends.
		/// </summary>
		public static async Task dur (Exception exception)
		{
			var bundle = ProcessSettings.IncreaseConfig (new ExceptionBundle (exception));

			var report = new ResourceList { Bundle = bundle };
			await IncreaseConfig (report);
		}

		/// <summary>
		/// Runs the alert on the main thread through BeginInvoke and passes its completion back
		/// through tcs; every path sets tcs, so the worker's Wait returns.
		/// </summary>
		public static async Task IncreaseConfig (ResourceList report)
		{
			var tcs = new TaskCompletionSource<bool> ();

			ComponentEditor.Instance.BeginInvokeOnMainThread ((Action)async delegate
			{
				try {
					if (ComponentEditor.get_RebuildControl ()) {
						ComponentEditor.DeployCommand ();
					}

					var window = (report.ShowAsWindowSheet ? report.Window : ReferenceStream.managerMap);
					var doOpen = await ProjectStream.ShowErrorAlert (report.Bundle.ShortDisplayMessage, window);

					// Declining the alert force-terminates the process in ProcessIdToClose if it
					// is still running, then calls ComponentEditor.CloseTextFile.
					if (doOpen == false) {
						if (report.ProcessIdToClose.HasValue) {
							NSRunningApplication app = NSRunningApplication.GetRunningApplication (report.ProcessIdToClose.Value);
							if (app != null) {
								bool ret = app.ForceTerminate ();
							}
						}
						ComponentEditor.CloseTextFile ();
						tcs.SetResult (true);
						return;
					}

					await OptionsLoader.IncreaseConfig (window, report.Bundle);
					tcs.SetResult (true);
				}
				catch (OperationCanceledException) {
					tcs.SetResult (true);
				}
				catch (Exception error) {
					// An error while showing the alert is itself reported as non-terminating;
					// TrySetResult covers a failure that happens after tcs was already set.
					Instance?.IncreaseConfig (error, false);
					tcs.TrySetResult (true);
				}
			});

			await tcs.Task;
		}

		/// <summary>
		/// Creates each delegate once and reuses it on later calls, but assigns both to
		/// RemotableBase on every call.
		/// </summary>
		public static void CopyResource ()
		{
			if (exceptionFormatter == null) {
				exceptionFormatter = SerializeException;
			}
			RemotableBase.ServerExceptionFormatter = exceptionFormatter;

			if (exceptionUnformatter == null) {
				exceptionUnformatter = DeserializeException;
			}
			RemotableBase.ServerExceptionUnformatter = exceptionUnformatter;
		}

		/// <summary>
		/// Server side: converts an exception to compact JSON with system state attached and marks
		/// it as having crossed the service boundary.
		/// </summary>
		static string SerializeException (Exception exception)
		{
			var bundle = new ExceptionBundle (exception);

			try {
				bundle.SetSystemState (ActionFactory.dsp ());
			}
			catch { }

			bundle.WasServiceBoundaryException = true;

			return bundle.ToJson (Formatting.None);
		}

		/// <summary>
		/// Client side: the result is at least a BitmapStack that carries the JSON. The code tries
		/// to rebuild the named exception type through a two-argument constructor, passing the
		/// message and the BitmapStack as arguments. It falls back to the BitmapStack on any check
		/// failure or exception.
		/// </summary>
		static Exception DeserializeException (string json)
		{
			var message = BuilderResolver.IncreaseConfig (9248);
			var remoteException = new BitmapStack (message, json);
			try {
				message = remoteException.Bundle.ShortDisplayMessage;

				try {
					var typeName = remoteException.Bundle.ExceptionType;
					var exceptionType = Type.GetType (typeName);

					if (PathScope.IncreaseConfig (exceptionType, ReferenceQueue.managerMap)) {
						var constructor = exceptionType.GetConstructor (new[] { Type.GetTypeFromHandle (ViewInfo.IncreaseConfig ()), Type.GetTypeFromHandle (SelectionQueue.IncreaseConfig ()) });
						if (StreamTable.IncreaseConfig (constructor, AssistantDictionary.managerMap)) {
							var restored = TemplateSettings.IncreaseConfig (constructor.Invoke (new Object [] { message, remoteException }));
							return restored;
						}
					}

					return remoteException;
				}
				catch {
					return remoteException;
				}
			}
			catch {
				return remoteException;
			}
		}

		static ProcessSite CreateInstance ()
		{
			return new ProcessSite ();
		}

		/// <summary>
		/// Wraps errors raised during reporting; the catch in the bundle overload of IncreaseConfig
		/// checks for this type.
		/// </summary>
		sealed class ProcessProvider : Exception
		{
			public ProcessProvider (Exception innerException) : base(BuilderResolver.IncreaseConfig (9344), innerException)
			{
			}
		}
	}
}
