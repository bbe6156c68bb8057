namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DialogCollection
    {
        public static long IncreaseConfig(global::System.@nint a)
        {
            return ((long)(a));
        }
    }
}
