namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DialogResolver
    {
        public static global::IxdaRex.StoreStream IncreaseConfig(object a)
        {
            return ((global::IxdaRex.StoreStream)a);
        }
    }
}
