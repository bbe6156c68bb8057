namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ComponentContext
    {
        public static global::System.RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(sbyte).TypeHandle;
        }
    }
}
