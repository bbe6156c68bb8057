namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class CommandQueue
    {
        public static global::System.RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(short).TypeHandle;
        }
    }
}
