namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DirectoryProvider
    {
        public static global::System.RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(global::Seldevel.Utils.TimeSpanParser).TypeHandle;
        }
    }
}
