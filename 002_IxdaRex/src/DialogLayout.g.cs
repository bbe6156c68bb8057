namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DialogLayout
    {
        public static global::System.nuint IncreaseConfig(global::System.TimeSpan[] a)
        {
            return ((global::System.nuint)a.Length);
        }
    }
}
