namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ControlManager
    {
        public static void IncreaseConfig(ref global::System.Nullable<global::Seldevel.Controller.CollectorStatus> a)
        {
            a = new global::System.Nullable<global::Seldevel.Controller.CollectorStatus>();
        }
    }
}
