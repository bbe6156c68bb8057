/*
 * Runs one background loop that checks whether a scheduled callback responds in time. The static
 * IncreaseConfig with two callbacks creates the single instance, and its constructor starts Run on
 * a long-running task. Each cycle, Run passes SignalTick to the schedule callback and waits for
 * the signal. If the signal does not arrive in time, Run calls refresh with a new
 * ReferenceOptions. Run then pauses up to five seconds before the next cycle. RebuildControl and
 * the finalizer call Stop, which cancels the loop and sets both events so that any pending wait
 * ends.
 */
using System;
using System.Threading;
namespace IxdaRex
{
    public sealed class MenuItemContext
    {
        static double managerMap, categoryInstance;
        /// <summary>
        /// When false, Run skips the scheduling and the timeout check but still loops every five
        /// seconds.
        /// </summary>
        public static bool bsg = true;
        /// <summary>
        /// Seconds Run waits for SignalTick, split into timerPosition - 1 and then 1; with 60 that
        /// is 59 s then 1 s. Values below 1 make the first timeout negative.
        /// </summary>
        public static double timerPosition = 60;

        static MenuItemContext instance;

        /// <summary>
        /// skipNext suppresses refresh for the current cycle and is cleared after each cycle.
        /// stopped is static, so after the first Stop, every later Stop call returns at once.
        /// </summary>
        static bool skipNext, stopped;

        System.Action<ReferenceOptions> refresh;
        System.Action<System.Action> schedule;
        CancellationTokenSource cancellation = new CancellationTokenSource();
        ManualResetEvent signal = new ManualResetEvent(false);
        AutoResetEvent wake = new AutoResetEvent(false);

        MenuItemContext(System.Action<System.Action> schedule, System.Action<ReferenceOptions> refresh)
        {
            this.refresh = refresh;
            this.schedule = schedule;
            var task = System.Threading.Tasks.Task.Factory.StartNew(Run, System.Threading.Tasks.TaskCreationOptions.LongRunning);
        }

        public static void IncreaseConfig()
        {
            skipNext = true;
        }


        public static void IncreaseConfig(System.Action<System.Action> schedule, System.Action<ReferenceOptions> refresh)
        {
            // Only the first call creates the instance and starts the loop; callbacks passed in
            // later calls are ignored.
            instance = instance ?? new MenuItemContext(schedule, refresh);
        }

        public static void RebuildControl()
        {
            if (instance == null)
                return;

            instance.Stop(true);
        }

        ~MenuItemContext()
        {
            Stop(true);
        }

        void Run()
        {
            Thread.CurrentThread.Name = BuilderResolver.IncreaseConfig(85710);

            while (!this.cancellation.IsCancellationRequested)
            {

                if (MenuItemContext.bsg)
                {
                    this.schedule(this.SignalTick);

                    // A timeout on the first wait gets one extra second before the cycle counts as
                    // missed.
                    var b = this.signal.WaitOne(TimeSpan.FromSeconds(timerPosition - 1));
                    if (!b)
                    {
                        b = this.signal.WaitOne(TimeSpan.FromSeconds(1));
                    }

                    // Refresh only fires after a full timeout, with no cancellation, no skip
                    // request, and bsg still true when the wait ends.
                    if (!b && !this.cancellation.IsCancellationRequested && !skipNext && bsg)
                    {
                        this.refresh(new ReferenceOptions());
                    }
                }

                skipNext = false;
                // Stop sets wake to cut this pause short.
                var manuallyTriggered = this.wake.WaitOne(TimeSpan.FromSeconds(5));
                // Resetting here keeps a late tick from the previous cycle from satisfying the
                // next wait.
                var resetManual = this.signal.Reset();
            }
        }

        void Stop(bool disposing)
        {
            if (stopped)
                return;

            stopped = true;

            // Cancel is requested before the events are set, so Run sees the request as soon as
            // its waits are released and leaves the loop.
            this.cancellation.Cancel();
            var set = this.wake.Set();
            var b = this.signal.Set();
        }

        void SignalTick()
        {
            this.signal.Set();
        }
    }
}
