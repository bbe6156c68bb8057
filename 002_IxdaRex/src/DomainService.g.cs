namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DomainService
    {
        public static global::System.RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(long).TypeHandle;
        }
    }
}
