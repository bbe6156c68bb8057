namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DockingPaneSite
    {
        public static global::System.RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(OptionsEventArgs).TypeHandle;
        }
    }
}
