/*
 * Names the current thread through the managed Thread.Name property. The libc imports are declared
 * but not called here.
 */
using System.Runtime.InteropServices;
using System.Threading;

namespace IxdaRex
{
    public static class ViewEditor
    {
        #region Native methods

        [DllImport("/usr/lib/libc.dylib", EntryPoint = "pthread_setname_np", SetLastError = true)]
        private static extern int SetNativeThreadName(string name);

        [DllImport("/usr/lib/libc.dylib", EntryPoint = "strerr")]
        private static extern int StrErr(int errno);

        #endregion

        #region Thread utility methods

        /// <summary>
        /// Sets name of the current thread.
        /// </summary>
        public static void fbj (string name)
        {
            // The name goes to whichever thread calls this method.
            Thread.CurrentThread.Name = name;
        }
        #endregion
    }
}
