namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ConnectionSite
    {
        public static bool IncreaseConfig(global::System.nfloat a, global::System.nfloat b)
        {
            return (a <= b);
        }
    }
}
