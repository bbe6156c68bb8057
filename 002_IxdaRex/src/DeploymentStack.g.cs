namespace IxdaRex
{
    using System;
    using System.Diagnostics;
    using System.Net.Http;

    [DebuggerStepThrough()]
    internal sealed class DeploymentStack
    {
        public static global::System.RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(global::System.Net.Http.HttpClient).TypeHandle;
        }
    }
}
