namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ComponentTree
    {
        public static global::System.nuint IncreaseConfig(byte[] a)
        {
            return ((global::System.nuint)a.Length);
        }
    }
}
