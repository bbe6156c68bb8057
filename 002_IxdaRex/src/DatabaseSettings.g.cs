namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DatabaseSettings
    {
        public static global::System.nuint IncreaseConfig(global::Seldevel.Persistence.ISessionSnapshot[] a)
        {
            return ((global::System.nuint)a.Length);
        }
    }
}
