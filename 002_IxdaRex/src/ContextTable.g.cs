namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ContextTable
    {
        public static bool IncreaseConfig(global::System.Uri a, global::System.Uri b)
        {
            return (a != b);
        }
    }
}
