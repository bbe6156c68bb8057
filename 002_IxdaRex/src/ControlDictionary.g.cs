namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ControlDictionary
    {
        public static bool IncreaseConfig(global::System.TimeSpan a, global::System.TimeSpan b)
        {
            return (a >= b);
        }
    }
}
