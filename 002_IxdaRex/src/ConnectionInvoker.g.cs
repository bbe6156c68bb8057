namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ConnectionInvoker
    {
        public static global::IxdaRex.ConfigStream IncreaseConfig(object a)
        {
            return ((global::IxdaRex.ConfigStream)a);
        }
    }
}
