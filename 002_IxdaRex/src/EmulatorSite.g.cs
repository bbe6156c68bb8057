namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class EmulatorSite
    {
        public static global::System.RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(decimal).TypeHandle;
        }
    }
}
