namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DiskSet
    {
        public static global::System.nuint IncreaseConfig(global::Seldevel.Model.IHost[] a)
        {
            return ((global::System.nuint)a.Length);
        }
    }
}
