/*
 * Ends the process through the C library's exit. Restart first launches another process, whose
 * path and arguments come from ContextTree.ReplaceRegistry lookups; the last argument is formatted
 * with the app bundle path.
 */
using System.Runtime.InteropServices;
using Foundation;

namespace IxdaRex
{
    /// <summary>
    /// Conventional way to exit GUI application.
    /// </summary>
    public static class FunctionCollection
    {
        [DllImport("/usr/lib/libc.dylib")]
        static extern void exit(int exitCode);

        /// <summary>
        /// Restarts the application.
        /// </summary>
        public static void Restart ()
        {
            NSTask task = new NSTask ();
            task.LaunchPath = ContextTree.ReplaceRegistry (7100);
            var args = new string [2];
            args [0] = ContextTree.ReplaceRegistry (7115);
            args [1] = string.Format (ContextTree.ReplaceRegistry (16483), NSBundle.MainBundle.BundlePath);
            task.Arguments = args;
            task.Launch ();
            // Launch does not wait for the task to finish, so the process exits at once and leaves
            // the launched task running.
            exit (0);
        }

        public static void Exit ()
        {
            exit (0);
        }
    }
}
