namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DiskDictionary
    {
        public static global::IxdaRex.MemoryType IncreaseConfig(object a)
        {
            return ((global::IxdaRex.MemoryType)a);
        }
    }
}
