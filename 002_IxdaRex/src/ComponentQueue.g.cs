namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ComponentQueue
    {
        public static void IncreaseConfig(ref global::System.TimeSpan a)
        {
            a = new global::System.TimeSpan();
        }
    }
}
