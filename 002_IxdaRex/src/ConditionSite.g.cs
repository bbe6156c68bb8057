namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ConditionSite
    {
        public static ulong IncreaseConfig(global::System.@nuint a)
        {
            return ((ulong)(a));
        }
    }
}
