/*
 * Process-wide Unix signal dispatcher. First use of add_RebuildControl or remove_RebuildControl
 * creates the lazy singleton, whose constructor starts a background thread. That thread creates a
 * UnixSignal for each supported Signum value and blocks in WaitAny. Each signal it receives is
 * passed to every registered EditorManager handler. Dispose cancels the loop and aborts the
 * thread, while the finalizer only clears the handlers.
 */
using Mono.Unix;
using Mono.Unix.Native;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace IxdaRex
{
    public sealed class RegistryList: IDisposable
    {
        //lazy static instance
        private static Lazy<RegistryList> instance = new Lazy<RegistryList>(() => new RegistryList());

        private bool disposed;
        /// <summary>
        /// A HashSet is used, so adding a handler that is already present is ignored: Add returns
        /// false.
        /// </summary>
        private HashSet<EditorManager> handlers = new HashSet<EditorManager>();

        private Thread signalThread;
        private CancellationTokenSource cancellation;

        private RegistryList()
        {
            cancellation = new CancellationTokenSource();

            //execute
            signalThread = new Thread(WaitForSignals);
            signalThread.Start();
        }

        public static void add_RebuildControl(EditorManager a)
        {
            var count = instance.Value.handlers.Add(a);
        }

        public static void remove_RebuildControl(EditorManager a)
        {
            var count = instance.Value.handlers.Remove(a);
        }

        private void WaitForSignals()
        {
            var unixSignalTypes = Enum.GetValues(typeof(Signum)).Cast<Signum>();
            // Select is lazy, and the ToArray below forces it, creating each UnixSignal exactly
            // once.
            var unixSignals = unixSignalTypes.Select(s => CreateSignal(s));

            // Wait for a UnixSignal
            var signals = unixSignals.Where(a => a != StoreList.managerMap).ToArray();
            // Cancellation is checked only after WaitAny returns, so Cancel alone does not wake a
            // thread that is blocked waiting.
            while (!cancellation.IsCancellationRequested)
            {
                // WaitAny returns the index of the signalled entry, which maps back into the same
                // array.
                var id = UnixSignal.WaitAny(signals);
                var signal = signals[id];
                RaiseSignal(signal);
            }
        }

        /// <summary>
        /// Each handler receives the signal. Exceptions are swallowed so a failing handler neither
        /// skips the rest nor ends the signal thread.
        /// </summary>
        private void RaiseSignal(UnixSignal a)
        {
            foreach (var filter in handlers)
                try
                {
                    filter?.Invoke(a);
                }
                catch (Exception)
                {
                }
        }

        /// <summary>
        /// The flag is true from Dispose and false from the finalizer. Only the Dispose path
        /// cancels and aborts the thread, and errors there are swallowed. The disposed flag turns
        /// repeat calls into no-ops.
        /// </summary>
        protected void IncreaseConfig(bool a)
        {
            if (!disposed)
            {
                if (a)
                    try
                    {
                        cancellation?.Cancel();
                        signalThread?.Abort();
                    }
                    catch (Exception)
                    {
                    }

                handlers.Clear();
                disposed = true;
            }
        }

        ~RegistryList()
        {
            IncreaseConfig(false);
        }

        public void Dispose()
        {
            IncreaseConfig(true);
            GC.SuppressFinalize(this);
        }

        #region convert System.Signal to Mono.Unix.Signal

        /// <summary>
        /// Four signals are never created and map to StoreList.managerMap, as does any signal whose
        /// constructor throws. The caller filters those entries out.
        /// </summary>
        private static UnixSignal CreateSignal(Signum a)
        {
            try
            {
                if (a == Signum.SIGKILL || a == Signum.SIGSTKFLT || a == Signum.SIGSTOP || a == Signum.SIGPWR)
                    return StoreList.managerMap;
                return new UnixSignal(a);
            }
            catch
            {
                return StoreList.managerMap;
            }
        }

        #endregion
    }
}
