namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DockingPaneSerializer
    {
        public static global::System.RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(Seldevel.Settings.SettingAttribute).TypeHandle;
        }
    }
}
