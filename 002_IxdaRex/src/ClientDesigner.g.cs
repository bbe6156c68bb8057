namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ClientDesigner
    {
        public static global::System.nuint IncreaseConfig(global::System.Diagnostics.StackFrame[] a)
        {
            return ((global::System.nuint)a.Length);
        }
    }
}
