namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class EmulatorManager
    {
        public static global::System.RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(System.Text.Encoding).TypeHandle;
        }
    }
}
