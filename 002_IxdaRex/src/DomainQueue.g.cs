namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DomainQueue
    {
        public static global::System.DateTime IncreaseConfig(global::System.DateTime a, global::System.TimeSpan b)
        {
            return (a - b);
        }
    }
}
