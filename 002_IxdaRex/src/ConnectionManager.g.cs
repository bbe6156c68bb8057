namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ConnectionManager
    {
        public static global::System.RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(global::IxdaRex.FunctionType).TypeHandle;
        }
    }
}
