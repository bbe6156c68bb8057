namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ConnectionSerializer
    {
        public static global::Seldevel.Utils.Enumeration IncreaseConfig(object a)
        {
            return ((global::Seldevel.Utils.Enumeration)a);
        }
    }
}
