namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DiskSettings
    {
        public static global::IxdaRex.QueueStream IncreaseConfig(object a)
        {
            return ((global::IxdaRex.QueueStream)a);
        }
    }
}
