namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class Control
    {
        public static global::System.nuint IncreaseConfig(global::Seldevel.Settings.IBaseConfiguration[] a)
        {
            return ((global::System.nuint)a.Length);
        }
    }
}
