namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ConnectionInfo
    {
        public static global::IxdaRex.ConnectionStream IncreaseConfig(object a)
        {
            return ((global::IxdaRex.ConnectionStream)a);
        }
    }
}
