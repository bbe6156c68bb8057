namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class CommandTable
    {
        public static global::IxdaRex.MemoryScope IncreaseConfig(object a)
        {
            return (a as global::IxdaRex.MemoryScope);
        }
    }
}
