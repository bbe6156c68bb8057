namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ControlList
    {
        public static global::System.RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(bool).TypeHandle;
        }
    }
}
