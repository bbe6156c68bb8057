namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ContextConverter
    {
        public static global::IxdaRex.MemoryLoader IncreaseConfig(object a)
        {
            return ((global::IxdaRex.MemoryLoader)a);
        }
    }
}
