/*
 * Owns a kqueue descriptor that the constructor opens and that Dispose or the finalizer closes.
 * Signal builds two kevent change entries. Each entry is initialised through
 * PaneEditor.ReplaceRegistry and given filter and flag values from other classes. The caller's
 * pointer is attached to the second entry, and the two-entry array is then passed to
 * ReplaceRegistry.
 */
using System;
using System.Runtime.InteropServices;

namespace IxdaRex
{
    public sealed partial class EmulatorLayout : IDisposable
    {
        /// <summary>
        /// Zero means closed. Dispose resets it so that later calls do not close the descriptor
        /// again.
        /// </summary>
        IntPtr kqueueHandle;

        [DllImport ("/usr/lib/libSystem.dylib")]
        static extern IntPtr kqueue ();

        [DllImport ("/usr/lib/libSystem.dylib")]
        static extern int close (IntPtr p);

        /// <summary>
        /// This overload takes the timeout as a raw pointer, and in kevent a null timeout waits
        /// without limit.
        /// </summary>
        [DllImport("/usr/lib/libSystem.dylib", SetLastError=true)]
        static unsafe extern int kevent(IntPtr kq, WindowInfo* changelist, int nchanges, WindowInfo* eventlist, int nevents, IntPtr timeout);

        /// <summary>
        /// This overload passes a timeout struct by reference for a bounded wait.
        /// </summary>
        [DllImport("/usr/lib/libSystem.dylib", SetLastError=true)]
        static unsafe extern int kevent(IntPtr kq, WindowInfo* changelist, int nchanges, WindowInfo* eventlist, int nevents, ref LineDictionary timeout);

        [DllImport("/usr/lib/libSystem.dylib", SetLastError=true)]
        static extern IntPtr strerror(int errnum);

        public EmulatorLayout ()
        {
            kqueueHandle = kqueue ();
        }

        /// <summary>
        /// Calls Dispose so the descriptor is released even when the owner never disposes the
        /// object.
        /// </summary>
        ~EmulatorLayout ()
        {
            Dispose();
        }

        /// <summary>
        /// Submits the two change entries to the queue.
        /// </summary>
        /// <param name="userData">User data attached to the second entry.</param>
        public void Signal (IntPtr userData = default(IntPtr))
        {
            var changeList = new WindowInfo [2];

            var registration = default(WindowInfo);
            PaneEditor.ReplaceRegistry (ref registration);
            registration.adb = NetworkDictionary.outputDisposed;
            // Three flag values are combined with bitwise OR into the first entry.
            registration.adc = BookmarkLoader.addressHandle | BookmarkLoader.managerInstance | BookmarkLoader.lastColor;
            changeList [0] = registration;

            var trigger = default(WindowInfo);
            PaneEditor.ReplaceRegistry (ref trigger);
            trigger.adb = NetworkDictionary.outputDisposed;
            trigger.ade = DeploymentSet.managerInstance;
            trigger.optionsInitialized = userData;
            changeList [1] = trigger;

            // Both entries are handed over together, in the order registration then trigger.
            ReplaceRegistry (changeList);
        }

        public void Dispose ()
        {
            if (kqueueHandle != IntPtr.Zero) {
                close (kqueueHandle);
                kqueueHandle = IntPtr.Zero;
            }
        }
    }
}
