namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DriveList
    {
        public static global::System.RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(global::IxdaRex.TreeNodeLoader).TypeHandle;
        }
    }
}
