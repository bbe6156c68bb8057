namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class FileSite
    {
        public static global::IxdaRex.IconInvoker IncreaseConfig(object a)
        {
            return ((global::IxdaRex.IconInvoker)a);
        }
    }
}
