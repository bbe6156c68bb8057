namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DiskInvoker
    {
        public static global::System.nuint IncreaseConfig(global::IxdaRex.ActivityTree[] a)
        {
            return ((global::System.nuint)a.Length);
        }
    }
}
