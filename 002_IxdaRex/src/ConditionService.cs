using System;

namespace IxdaRex
{
    /// <summary>
    /// Wraps an exception with the time, thread and call stack of the event in its Data.
    /// </summary>
    public sealed class ConditionService : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConditionService"/> class.
        /// </summary>
        /// <param name="exception">Exception.</param>
        /// <param name="time">Time of event.</param>
        /// <param name="threadId">Thread identifier.</param>
        /// <param name="call_stack">Call stack.</param>
        public ConditionService(Exception exception, string time, string threadId, string call_stack)
            : base(ContextTree.ReplaceRegistry(61159), exception)
        {
            Data[ContextTree.ReplaceRegistry(61204)] = time;
            Data[ContextTree.ReplaceRegistry(61229)] = threadId;
            Data[ContextTree.ReplaceRegistry(61254)] = call_stack;
        }
    }
}
