namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DialogTable
    {
        public static int IncreaseConfig(global::System.@nint a)
        {
            return ((int)(a));
        }
    }
}
