/*
 * Catches application exceptions, writes them to a log file and then shows them to the user one at
 * a time. The lazily created singleton hooks unobserved task exceptions and unhandled AppDomain
 * exceptions and turns each exception into an ExceptionBundle, which it writes through
 * OptionsLayout. Unless the app runs in service mode, it then picks a window on the main thread,
 * attaches a screenshot and adds a PartitionScope to a BlockingCollection. A long-running worker
 * takes each queued scope and awaits a main-thread dialog before taking the next one.
 * ProcessNetwork() must run once to create that queue; until then, exceptions are only logged.
 * RegisterPartition() separately installs the JSON formatters that carry exceptions across the
 * remoting boundary.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using Newtonsoft.Json;
using Remoting;
using Seldevel.ExceptionManagement;

namespace IxdaRex
{
    public sealed class ServerQueue
    {
        /// <summary>
        /// Null until ProcessNetwork() runs; while it is null, OrderAssistant(ExceptionBundle, ...)
        /// logs bundles but never queues them.
        /// </summary>
        private BlockingCollection<PartitionScope> queue;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private OptionsLayout exceptionLogManager;
        /// <summary>
        /// Non-null once the worker has started; ProcessNetwork() uses it to refuse a second start.
        /// </summary>
        private Task queueTask;
        /// <summary>
        /// Both delegates are created on the first RegisterPartition() call and reused, so repeated
        /// calls hand RemotableBase the same delegate instances.
        /// </summary>
        private static FormatExceptionToJSON exceptionFormatter;
        private static FormatJsonToException exceptionUnformatter;
        /// <summary>
        /// Lazy&lt;T&gt; builds one instance on first access to Instance, so the constructor
        /// subscribes the global handlers only once.
        /// </summary>
        static Lazy<ServerQueue> instance = new Lazy<ServerQueue>(() => new ServerQueue());

        public static string filterAvailable = "-queue.txt";
        /// <summary>
        /// Combines the app log directory with filterAvailable to give the log file path.
        /// </summary>
        public string get_OrderAssistant()
        {
            return Path.Combine(ToolboxTree.AppLogDirectory, filterAvailable);
        }

        private ServerQueue()
        {
            // The log manager is assigned before the handlers are subscribed, so a handler that
            // fires right away finds ExceptionLogManager set.
            ExceptionLogManager = new OptionsLayout(get_OrderAssistant());
            TaskScheduler.UnobservedTaskException += HandleUnobservedTaskException;
            AppDomain.CurrentDomain.UnhandledException += HandleTopLevelException;
        }

        public OptionsLayout ExceptionLogManager
        {
            get { return exceptionLogManager; }
            private set { exceptionLogManager = value; }
        }

        public static ServerQueue Instance
        {
            get { return instance.Value; }
        }

        /// <summary>
        /// Reading Instance forces the lazy construction, which hooks the global exception handlers
        /// as a side effect.
        /// </summary>
        public static void OrderAssistant()
        {
            if (Instance == null)
                throw new Exception("ExceptionHandler must have been initialized");
        }

        /// <summary>
        /// Starts the single consumer thread; a second call throws because queueTask is already
        /// set.
        /// </summary>
        public void ProcessNetwork()
        {
            if (queueTask != null)
                throw new Exception(string.Format("{0} is running already", "ExceptionHandler"));
            queue = new BlockingCollection<PartitionScope>();
            queueTask = Task.Factory.StartNew(ProcessQueue, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Builds a bundle and shows it straight away through the static dialog path, without
        /// logging it and without the queue.
        /// </summary>
        public static async Task eqc(Exception exception)
        {
            var bundle = eqb(exception);
            var scope = new PartitionScope { Bundle = bundle };
            await OrderAssistant(scope);
        }

        void HandleTopLevelException(object sender, UnhandledExceptionEventArgs args)
        {
            try
            {
                if (ActivatorDesigner.BackdoorEnabled && ActivatorDesigner.OrderAssistant("debug"))
                    Console.WriteLine("{0}: {1}", "HandleTopLevelException", args.ExceptionObject);
            }
            catch
            {
            }

            // Falls back to a new Exception built from ExceptionObject's text, or from
            // ActionQueue.filterAvailable when ExceptionObject is null, if
            // BitmapInfo.OrderAssistant gives null.
            var exception = BitmapInfo.OrderAssistant(args.ExceptionObject) ??
                            new Exception(args.ExceptionObject != null
                                ? args.ExceptionObject.ToString()
                                : ActionQueue.filterAvailable);
            // The terminating flag is passed on so that a terminating exception is logged but not
            // queued for display.
            if (args.IsTerminating)
                OrderAssistant(exception, true);
            else
                OrderAssistant(exception, false);
        }

        void HandleUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs args)
        {
            // Marking the exception as observed stops the task scheduler from escalating it,
            // whatever this handler does next.
            args.SetObserved();

            Exception exception = args.Exception;
            // Unwraps while SymbolProvider.OrderAssistant matches, moving to InnerException each
            // time; the three checks that follow then drop matching exceptions without logging
            // them.
            while (SymbolProvider.OrderAssistant(exception) != null)
                exception = SymbolProvider.OrderAssistant(exception).InnerException;
            if (XmlFileResolver.OrderAssistant(exception) != null)
                return;
            if (FormOptions.OrderAssistant(exception) != null)
                return;
            if (BitmapTree.OrderAssistant(exception) != null)
                return;

            try
            {
                if (ActivatorDesigner.BackdoorEnabled && ActivatorDesigner.OrderAssistant("debug"))
                    Console.WriteLine("{0}: {1}", "HandleUnhandledTaskException", exception);
            }
            catch
            {
            }

            OrderAssistant(exception);
        }

        void ProcessQueue()
        {
            // GetConsumingEnumerable blocks until an item arrives, and Wait keeps the worker on
            // one scope until its dialog flow ends, so dialogs never overlap.
            foreach (var scope in queue.GetConsumingEnumerable())
            {
                OrderAssistant(scope).Wait();
                // Completes the caller's TaskCompletionSource only after its dialog has finished.
                if (scope.tcs != null)
                    scope.tcs.SetResult(true);
            }
        }

        public void OrderAssistant(Exception exception)
        {
            OrderAssistant(exception, false);
        }

        /// <summary>
        /// Only writes the bundle to the log (and to the console in debug mode); no window,
        /// screenshot or queue is involved.
        /// </summary>
        public void OrderAssistant(ExceptionBundle bundle)
        {
            try
            {
                if (ActivatorDesigner.BackdoorEnabled && ActivatorDesigner.OrderAssistant("debug"))
                    Console.WriteLine("{0}: {1}", "LogException(ExceptionBundle)",
                        string.Join(Environment.NewLine, bundle.OriginalExceptionStackTraces));
            }
            catch
            {
            }

            try
            {
                // A failure to write the log is caught and sent to the console, so logging can
                // never throw back into a handler.
                ExceptionLogManager.OrderAssistant(bundle);
            }
            catch (Exception logException)
            {
                Console.WriteLine("{0}: {1}", "Unable to log exception to file", logException);
            }
        }

        /// <summary>
        /// Builds and logs a bundle without any UI.
        /// </summary>
        public void ProcessNetwork(Exception exception)
        {
            var bundle = eqb(exception);
            var processedBundle = AssistantInvoker.OrderAssistant(bundle);
            OrderAssistant(bundle);
        }

        /// <summary>
        /// When MenuEventArgs.OrderAssistant recognises an exception from the server, the server's
        /// bundle is reused and a bundle made from the client-side exception is attached as
        /// ClientBoundaryExceptionBundle; otherwise a new bundle is made from the exception and
        /// passed to AssistantInvoker.
        /// </summary>
        public static ExceptionBundle eqb(Exception exception)
        {
            ExceptionBundle bundle = null;
            var serverException = MenuEventArgs.OrderAssistant(exception);
            if (serverException != null)
            {
                bundle = serverException.Bundle;
                bundle.ClientBoundaryExceptionBundle = AssistantInvoker.OrderAssistant(new ExceptionBundle(exception));
            }
            else
            {
                bundle = new ExceptionBundle(exception);
                AssistantInvoker.OrderAssistant(bundle);
            }
            return bundle;
        }

        public void OrderAssistant(Exception exception, bool isTerminating = false, NSWindow window = null,
            TaskCompletionSource<bool> completion = null, int? processIdToClose = null)
        {
            // A null argument is replaced by a placeholder exception, so every later step has a
            // bundle to work with.
            if (exception == null)
                exception = new Exception("HandleException called with null exception");
            var bundle = eqb(exception);
            OrderAssistant(bundle, isTerminating, window, completion, processIdToClose);
        }

        public void OrderAssistant(ExceptionBundle bundle, bool isTerminating = false, NSWindow window = null,
            TaskCompletionSource<bool> completion = null, int? processIdToClose = null)
        {
            try
            {
                if (ActivatorDesigner.BackdoorEnabled && ActivatorDesigner.OrderAssistant("debug"))
                    Console.WriteLine("{0}: {1}", "LogException(ExceptionBundle)",
                        string.Join(Environment.NewLine, bundle.OriginalExceptionStackTraces));
            }
            catch
            {
            }

            try
            {
                ExceptionLogManager.OrderAssistant(bundle);
            }
            catch (Exception logException)
            {
                Console.WriteLine("{0}: {1}", "Unable to log exception to file", logException);
            }

            // In service mode there is no UI, so the method stops after logging.
            if (global::IxdaRex.Mac.CommandLineOptions.Instance.ServiceMode)
            {
                return;
            }

            // The window lookup, the screenshot and the queueing run on the main thread; the local
            // function declared below is callable here because C# local functions are in scope
            // throughout their enclosing method.
            SelectionContext.Instance.InvokeOnMainThread(InvokeOnMainThreadHelper);

            void InvokeOnMainThreadHelper()
            {
                try
                {
                    // Worked out from the window the caller passed in, before the fallback below
                    // fills it: false only when that argument is the same reference as
                    // PaneDictionary.filterAvailable, so a caller who passed no window still gets
                    // a sheet on the chosen window.
                    var showAsWindowSheet = !ReferenceEquals(window, PaneDictionary.filterAvailable);
                    if (window == null)
                    {
                        // Prefers the controller whose window is currently key, and otherwise
                        // takes the last controller in the list.
                        if (SelectionContext.BaseTraceWindowControllers.Count > 0)
                        {
                            CommandOptions controller = null;
                            controller = SelectionContext.BaseTraceWindowControllers.FirstOrDefault(c => c.get_ListForm().IsKeyWindow);
                            if (controller == null)
                                controller = SelectionContext.BaseTraceWindowControllers.LastOrDefault();
                            if (controller != null)
                                window = controller.get_ListForm();
                        }
                    }

                    if (window != null)
                    {
                        try
                        {
                            // A failed screenshot is only written to the console; the bundle is
                            // still queued without one.
                            bundle.Screenshot = ResourceTree.OrderAssistant(window);
                        }
                        catch (Exception screenshotException)
                        {
                            Console.WriteLine("{0}: {1}", "Unable to capture screenshot of current application state.",
                                screenshotException);
                        }
                    }

                    // Terminating exceptions, and any exception reported before ProcessNetwork()
                    // has created the queue, go no further than logging.
                    if (!isTerminating && queue != null)
                    {
                        queue.TryAdd(new PartitionScope
                        {
                            Bundle = bundle,
                            Window = window,
                            ShowAsWindowSheet = showAsWindowSheet,
                            tcs = completion,
                            ProcessIdToClose = processIdToClose
                        });
                    }
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception mainThreadError)
                {
                    // The bundle's type is checked first, so an error raised while reporting a
                    // MainThreadException is not wrapped and reported again, which would repeat
                    // endlessly.
                    if (!bundle.IsExceptionType<MainThreadException>())
                    {
                        OrderAssistant(new MainThreadException(mainThreadError));
                    }
                }
            }
        }

        /// <summary>
        /// Plugs this class's converters into RemotableBase: FormatServerException serialises an
        /// exception for remoting and ParseServerException rebuilds one from that JSON.
        /// </summary>
        public static void RegisterPartition()
        {
            exceptionFormatter ??= FormatServerException;
            RemotableBase.ServerExceptionFormatter = exceptionFormatter;
            exceptionUnformatter ??= ParseServerException;
            RemotableBase.ServerExceptionUnformatter = exceptionUnformatter;
        }

        private static string FormatServerException(Exception exception)
        {
            var bundle = new ExceptionBundle(exception);
            try
            {
                // Attaching system state is best-effort; if it fails, the exception is still
                // serialised without it.
                bundle.SetSystemState(ViewAttribute.eny());
            }
            catch
            {
            }

            // The flag marks the bundle as crossing the service boundary before it becomes compact
            // JSON.
            bundle.WasServiceBoundaryException = true;
            return bundle.ToJson(Formatting.None);
        }

        private static Exception ParseServerException(string json)
        {
            var message = "Error on server occurred";
            // The wrapper holding the raw JSON is the fallback result on every path that cannot
            // rebuild the original type.
            var exception = new MenuEventArgs(message, json);
            try
            {
                message = exception.Bundle.ShortDisplayMessage;
                try
                {
                    var exceptionType = exception.Bundle.ExceptionType;
                    var type = Type.GetType(exceptionType);
                    // Attempts to rebuild the original exception type from its name, using a
                    // constructor that takes the display message and the wrapper as arguments; any
                    // failure here is caught and the wrapper is returned.
                    if (BuilderCollection.OrderAssistant(type, MemoryList.filterAvailable))
                    {
                        var constructor = type.GetConstructor(new[]
                        {
                            Type.GetTypeFromHandle(PartitionContext.OrderAssistant()),
                            Type.GetTypeFromHandle(MemoryEditor.OrderAssistant())
                        });
                        if (FunctionProvider.OrderAssistant(constructor, ActivityDesigner.filterAvailable))
                            return DirectoryType.OrderAssistant(constructor.Invoke(new object[] {message, exception}));
                    }

                    return exception;
                }
                catch
                {
                    return exception;
                }
            }
            catch
            {
                return exception;
            }
        }

        sealed class MainThreadException : Exception
        {
            public MainThreadException(Exception innerException)
                : base("Error on main thread occured", innerException)
            {
            }
        }

        /// <summary>
        /// Posts the dialog to the main thread and awaits a TaskCompletionSource, so the caller
        /// resumes only when the user has answered and the follow-up step has finished.
        /// </summary>
        public static async Task OrderAssistant(PartitionScope scope)
        {
            var completion = new TaskCompletionSource<bool>();
            SelectionContext.Instance.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    if (SelectionContext.get_ProcessNetwork())
                    {
                        SelectionContext.UpdateSelection();
                    }

                    NSWindow parent = null;
                    if (scope.ShowAsWindowSheet)
                        parent = scope.Window;
                    else
                        parent = PaneDictionary.filterAvailable;

                    // A false answer ends the flow with the process kill and CloneCondition below;
                    // any other answer passes the bundle to ServerManager.OrderAssistant.
                    var confirmed = await DatabaseManager.OrderAssistant(scope.Bundle.ShortDisplayMessage, parent);
                    if (confirmed == false)
                    {
                        if (scope.ProcessIdToClose.HasValue)
                        {
                            // The process is killed only if the given id still matches a running
                            // application.
                            var nsRunningApp =
                                NSRunningApplication.GetRunningApplication(scope.ProcessIdToClose.Value);
                            if (nsRunningApp != null)
                                nsRunningApp.ForceTerminate();
                        }

                        SelectionContext.CloneCondition();
                        completion.SetResult(true);
                        return;
                    }

                    await ServerManager.OrderAssistant(scope.Bundle);
                    completion.SetResult(true);
                }
                catch (OperationCanceledException)
                {
                    completion.SetResult(true);
                }
                catch (Exception error)
                {
                    // Errors from the dialog flow are reported through the full path, which may
                    // queue a further dialog; TrySetResult is used because completion may already
                    // have been set before the error was thrown.
                    ServerQueue.Instance?.OrderAssistant(error);
                    completion.TrySetResult(true);
                }
            });
            await completion.Task;
        }
    }
}
