namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class EmulatorLoader
    {
        public static global::IxdaRex.Mac.UserAlertsView IncreaseConfig(object a)
        {
            return ((global::IxdaRex.Mac.UserAlertsView)a);
        }
    }
}
