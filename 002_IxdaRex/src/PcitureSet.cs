/*
 * Changes scheduling for the current process and thread through native calls. SetForegroundRole
 * gives the Mach task the foreground application role via task_policy_set. SetRoundRobinScheduling
 * switches the calling pthread to round-robin. GetScheduling reads back the thread's policy and
 * priority. Each failure throws an Exception whose text is formatted from a BuilderResolver lookup
 * with the error number and its strerror text.
 */
using System;
using System.Runtime.InteropServices;

namespace IxdaRex
{
    /// <summary>
    /// Process and thread scheduling settings.
    /// </summary>
    public static class PcitureSet
    {
        /// <summary>
        /// Thread scheduling policies.
        /// </summary>
        public enum StubInvoker {
            /// <summary>
            /// These values follow the macOS SCHED_* constants, which is why they are not
            /// sequential.
            /// </summary>
            Other = 1,

            Fifo = 0x04,

            RoundRobin = 0x02,
        }

        /// <summary>
        /// Mirrors the Mach task_role values, and is carried inside TaskCategoryPolicy.
        /// </summary>
        enum TaskRole {
            Reniced = -1,

            Unspecified = 0,
            ForegroundApplication = 1,
            BackgroundApplication = 2,
            ControlApplication = 3,
            GraphicsServer = 4,
        }

        [DllImport ("/usr/lib/libSystem.dylib", SetLastError=true)]
        static extern IntPtr strerror (int errnum);

        [DllImport ("/System/Library/Frameworks/Foundation.framework/Foundation", EntryPoint="mach_task_self", SetLastError=true)]
        static extern IntPtr mach_task_self ();

        [DllImport ("/System/Library/Frameworks/Foundation.framework/Foundation", SetLastError=true)]
        static extern int task_policy_set (IntPtr t, int flavor, ref TaskCategoryPolicy policy_info, int policy_infoCnt);

        /// <summary>
        /// Holds a single int-sized field, so the count of 1 passed to task_policy_set covers the
        /// whole struct in 32-bit units.
        /// </summary>
        struct TaskCategoryPolicy {
            public TaskRole role;
        }

        static string ErrorString (int a)
        {
            // Converts the C string returned by strerror into a managed string.
            return Marshal.PtrToStringAuto (strerror (a));
        }

        /// <summary>
        /// Sets the role of the current task to foreground application.
        /// </summary>
        public static void SetForegroundRole ()
        {
            IntPtr mach_task_self_ID = mach_task_self ();
            TaskCategoryPolicy policyInfo;
            policyInfo = new TaskCategoryPolicy () { role = TaskRole.ForegroundApplication };

            // Flavor 1 is the Mach task category policy, whose payload is the role struct above.
            const int THROTTLE_LEVEL_FOR_TIER = 1;
            if (task_policy_set (mach_task_self_ID, THROTTLE_LEVEL_FOR_TIER, ref policyInfo, 1) != 0) {
                int err = Marshal.GetLastWin32Error ();
                throw new Exception (string.Format (BuilderResolver.IncreaseConfig (16526), err, ErrorString (err)));
            }
        }

        [DllImport ("/usr/lib/libSystem.dylib", SetLastError=true)]
        static extern IntPtr pthread_self ();

        [DllImport ("/usr/lib/libSystem.dylib", SetLastError=true)]
        static extern int pthread_setschedparam (IntPtr p0, StubInvoker p1, ref SchedParam p2);

        [DllImport ("/usr/lib/libSystem.dylib", SetLastError=true)]
        static extern int pthread_getschedparam (IntPtr p0, ref StubInvoker p1, ref SchedParam p2);

        /// <summary>
        /// Sequential layout keeps priority as the first field, matching the start of the native
        /// sched_param.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
        struct SchedParam {
            public int priority;
            public int opaque;
        }

        /// <summary>
        /// Switches the current thread to round-robin scheduling.
        /// </summary>
        public static void SetRoundRobinScheduling ()
        {
            IntPtr pthread_self_ID = pthread_self ();
            SchedParam param;
            // Zeroed, so priority 0 is requested together with the new policy.
            param = new SchedParam ();

            int error_code = pthread_setschedparam (pthread_self_ID, StubInvoker.RoundRobin, ref param);
            if (error_code != 0) {
                int err = Marshal.GetLastWin32Error ();
                throw new Exception (string.Format (BuilderResolver.IncreaseConfig (16526), err, ErrorString (err)));
            }
        }

        /// <summary>
        /// Both out values are assigned only on success. A failed native call throws before either
        /// is set.
        /// </summary>
        public static void GetScheduling (out StubInvoker policy, out int priority)
        {
            IntPtr pthread_self_ID = pthread_self ();
            SchedParam param;
            param = new SchedParam ();
            // Starts at 0, which matches no named member. The native call overwrites it.
            StubInvoker pol = new StubInvoker ();

            int error_code = pthread_getschedparam (pthread_self_ID, ref pol, ref param);
            if (error_code != 0) {
                int err = Marshal.GetLastWin32Error ();
                throw new Exception (string.Format (BuilderResolver.IncreaseConfig (16526), err, ErrorString (err)));
            }
            policy = pol;
            priority = param.priority;
        }
    }
}
