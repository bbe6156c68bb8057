namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class FunctionStream
    {
        public static global::System.RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(global::System.Diagnostics.Process).TypeHandle;
        }
    }
}
