/*
 * Throttles an action: it runs at once, and for the length of delay only the newest value passed
 * in is kept, to run when the delay ends.
 */
using System;
using Newtonsoft.Json;
using System.Security;
using System.Threading.Tasks;

namespace IxdaRex
{
    public static class AspectInfo
    {
        sealed class ThrottledAction<A>
        {
            internal bool isWaiting;
            internal A pendingValue;
            internal Action<A> action;
            internal TimeSpan delay;

            internal void Invoke(A a)
            {
                if (isWaiting)
                {
                    pendingValue = a;
                    return;
                }

                isWaiting = true;
                action(a);
                Task.Delay(delay)
                    .ContinueWith(OnDelayElapsed);
            }

            internal void OnDelayElapsed(Task a)
            {
                isWaiting = false;

                // A pending value equal to default(A), such as null or 0, counts as nothing
                // pending and never runs. The pending run does not start a new wait.
                if (!Equals(pendingValue, default(A)))
                {
                    var execute = pendingValue;
                    pendingValue = default(A);
                    action(execute);
                }
            }
        }
    }
}
