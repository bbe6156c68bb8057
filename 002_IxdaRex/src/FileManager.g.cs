namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class FileManager
    {
        public static global::System.nuint IncreaseConfig(global::Seldevel.Persistence.ISquad[] a)
        {
            return ((global::System.nuint)a.Length);
        }
    }
}
