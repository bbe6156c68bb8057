namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ContextContext
    {
        public static global::System.nuint IncreaseConfig(global::AppKit.NSTableColumn[] a)
        {
            return ((global::System.nuint)a.Length);
        }
    }
}
