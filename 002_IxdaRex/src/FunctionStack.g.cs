namespace IxdaRex
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class FunctionStack
    {
        public static global::System.RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(global::System.Collections.Generic.KeyValuePair<string, object>).TypeHandle;
        }
    }
}
