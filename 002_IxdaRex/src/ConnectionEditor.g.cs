namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ConnectionEditor
    {
        public static global::System.TimeSpan IncreaseConfig(global::System.TimeSpan a, global::System.TimeSpan b)
        {
            return (a + b);
        }
    }
}
