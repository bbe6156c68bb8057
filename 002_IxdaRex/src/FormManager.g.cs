namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class FormManager
    {
        public static global::System.RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(uint).TypeHandle;
        }
    }
}
