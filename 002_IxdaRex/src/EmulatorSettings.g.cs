namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class EmulatorSettings
    {
        public static global::System.RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(System.IO.Stream).TypeHandle;
        }
    }
}
