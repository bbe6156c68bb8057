namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class Context
    {
        public static global::System.RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(global::System.Int32).TypeHandle;
        }
    }
}
