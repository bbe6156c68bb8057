/*
 * Returns a task that a scheduled NSTimer completes after the given delay, as an awaitable pause
 * driven by the run loop.
 */
using System;
using System.Threading.Tasks;
using Foundation;

namespace IxdaRex
{
    public static class NodeType
    {
        public static Task IncreaseConfig(TimeSpan delay)
        {
            var completion = new TaskCompletionSource<object>();
            var timer = NSTimer.CreateScheduledTimer(delay, t => completion.TrySetResult(null));
            return completion.Task;
        }
    }
}
