namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DomainResolver
    {
        public static bool IncreaseConfig(global::System.DateTime a, global::System.DateTime b)
        {
            return (a == b);
        }
    }
}
