namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class FunctionSet
    {
        public static bool IncreaseConfig(global::System.IntPtr a, global::System.IntPtr b)
        {
            return (a == b);
        }
    }
}
