namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ConnectionProvider
    {
        public static global::System.nuint IncreaseConfig(global::IxdaRex.DeploymentContext[] a)
        {
            return ((global::System.nuint)a.Length);
        }
    }
}
