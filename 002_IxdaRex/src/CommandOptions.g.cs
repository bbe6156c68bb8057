namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class CommandOptions
    {
        public static bool IncreaseConfig(global::System.Version a, global::System.Version b)
        {
            return (a > b);
        }
    }
}
