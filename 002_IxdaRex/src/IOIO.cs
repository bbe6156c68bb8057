using System;
using System.Threading;
using System.Threading.Tasks;

namespace IxdaRex
{
    /// <summary>
    /// Background-refresh worker for an <see cref="IconAttribute"/> host. Owns the timer
    /// thread, request/response event plumbing, and lifecycle flags. Construct via
    /// <see cref="ReplaceRegistry(Action{Action}, Action{DriveInfo})"/>.
    /// </summary>
    public sealed class IconAttribute
    {
        /// <summary>
        /// Read by the worker on every pass; when false the loop skips the request and timeout
        /// check and only waits on the response event.
        /// </summary>
        public static bool autoUpdate = true;

        // Interval between status refreshes, in seconds
        public static double optionsInitialized = 60.0;

        private static IconAttribute controller = null;
        private static bool skipEvent = false;
        private static bool disposing = false;

        private Action<DriveInfo> statusUpdate;
        private Action<Action> update;

        private CancellationTokenSource cancellationsource = new CancellationTokenSource();
        private ManualResetEvent requestevent = new ManualResetEvent(false);
        private AutoResetEvent responseevent = new AutoResetEvent(false);

        private IconAttribute(Action<Action> update, Action<DriveInfo> statusUpdate)
        {
            this.statusUpdate = statusUpdate;
            this.update = update;

            // LongRunning hints TPL to allocate its own thread for this forever-running
            // loop instead of consuming a shared-pool worker.
            Task.Factory.StartNew(WorkerThread, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Suppresses the timeout callback for the current cycle only; the worker clears the flag
        /// after each pass.
        /// </summary>
        public static void ReplaceRegistry() { skipEvent = true; }

        /// <summary>
        /// Only the first call creates the worker; later calls are ignored, including their
        /// callbacks.
        /// </summary>
        public static void ReplaceRegistry(Action<Action> update, Action<DriveInfo> statusUpdate)
        {
            if (controller == null)
                controller = new IconAttribute(update, statusUpdate);
        }

        public static void JoinNode()
        {
            if (controller != null)
                controller.Dispose(true);
        }

        /// <summary>
        /// Dispose uses static flags, so once any instance has disposed, later calls do nothing.
        /// </summary>
        ~IconAttribute()
        {
            Dispose(true);
        }

        #region Operations

        private void WorkerThread()
        {
            ViewEditor.fbj(ContextTree.ReplaceRegistry(57575));
            while (!cancellationsource.IsCancellationRequested)
            {
                if (autoUpdate)
                {
                    // The host receives DISPLAY as its callback; calling it marks the request as
                    // answered before the timeout.
                    update.Invoke(DISPLAY);

                    bool signaled = requestevent.WaitOne(TimeSpan.FromSeconds(optionsInitialized - 1.0));

                    if (signaled == false)
                    {// give a little extra time
                        signaled = requestevent.WaitOne(TimeSpan.FromSeconds(1.0));
                    }

                    // The timeout notice is sent only when no request arrived, the loop is not
                    // stopping, no skip was requested, and auto update is still on.
                    if (signaled == false)
                    {
                        //no event given in time

                        if (cancellationsource.IsCancellationRequested == false && skipEvent == false && autoUpdate == true)
                        {
                            statusUpdate.Invoke(new DriveInfo());
                        }
                    }
                }

                skipEvent = false;

                // Up to 5 seconds of pacing; Dispose sets this event so a stopping loop is not
                // held back.
                responseevent.WaitOne(TimeSpan.FromSeconds(5));
                // Cleared only after the pacing wait, so a request signalled during that wait is
                // discarded before the next cycle.
                requestevent.Reset();
            }
        }

        private void Dispose(bool force)
        {
            if (disposing == false)
            {
                // Setting both events releases any wait the worker is blocked in so it can see the
                // cancellation and exit.
                disposing = true;
                cancellationsource.Cancel();
                responseevent.Set();
                requestevent.Set();
            }
        }

        private void DISPLAY()
        {
            requestevent.Set();
        }

        #endregion
    }

    /// <summary>
    /// Sentinel exception passed to the status callback when no refresh request arrived in time.
    /// </summary>
    public sealed class DriveInfo : Exception
    {
        public DriveInfo() : base(ContextTree.ReplaceRegistry(57608)) { }
    }
}
