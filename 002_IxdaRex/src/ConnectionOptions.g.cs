namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ConnectionOptions
    {
        public static global::System.TimeSpan IncreaseConfig(global::System.TimeSpan a, global::System.TimeSpan b)
        {
            return (a - b);
        }
    }
}
