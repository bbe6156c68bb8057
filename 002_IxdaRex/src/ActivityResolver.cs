/*
 * Holds a helper that runs a value factory and reports its outcome through a TaskCompletionSource,
 * along with two calls that abort the worker thread and mark the task canceled; all three fields
 * must be assigned first.
 */
using System;
using System.Threading.Tasks;
using System.Threading;

namespace IxdaRex
{
    public static class ActivityResolver
    {
        sealed class PluginTree<A>
        {
            internal Func<A> valueFactory;
            internal TaskCompletionSource<A> completionSource;
            internal Thread workerThread;

            public PluginTree() {}

            internal void ReplaceRegistry ()
            {
                try {
                    // The TrySet calls let only the first outcome stick, so a cancel that comes
                    // after a result has no effect.
                    var result = valueFactory ();
                    completionSource.TrySetResult (result);
                } catch (Exception ex) {
                    completionSource.TrySetException (ex);
                }
            }        

            internal void ReplaceRegistry (Task task)
            {
                try {
                    // Exceptions from the abort are swallowed so that the task is still marked
                    // canceled.
                    workerThread.Abort ();
                } catch {}
                completionSource.TrySetCanceled ();
            }

            internal void JoinNode ()
            {
                try {
                    workerThread.Abort ();
                } catch  {}
                completionSource.TrySetCanceled ();
            }
        }
    }
}
