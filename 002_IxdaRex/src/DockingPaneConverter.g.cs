namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DockingPaneConverter
    {
        public static global::System.RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(MetaUI.MetaSetting).TypeHandle;
        }
    }
}
