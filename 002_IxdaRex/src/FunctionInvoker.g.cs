namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class FunctionInvoker
    {
        public static global::System.nuint IncreaseConfig(global::AppKit.NSButton[] a)
        {
            return ((global::System.nuint)a.Length);
        }
    }
}
