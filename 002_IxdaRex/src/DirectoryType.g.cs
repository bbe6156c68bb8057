namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DirectoryType
    {
        public static global::IxdaRex.Mac.UserAlertsView IncreaseConfig(object a)
        {
            return (a as global::IxdaRex.Mac.UserAlertsView);
        }
    }
}
