namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ComponentConverter
    {
        public static bool IncreaseConfig(global::System.TimeSpan a, global::System.TimeSpan b)
        {
            return (a > b);
        }
    }
}
