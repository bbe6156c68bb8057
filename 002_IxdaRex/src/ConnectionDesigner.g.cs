namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ConnectionDesigner
    {
        public static global::System.nuint IncreaseConfig(global::Seldevel.Model.IHostStatDef[] a)
        {
            return ((global::System.nuint)a.Length);
        }
    }
}
