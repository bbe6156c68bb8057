namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DeploymentScope
    {
        public static global::System.RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(char).TypeHandle;
        }
    }
}
