namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ContextSettings
    {
        public static global::System.Action<global::IxdaRex.PartitionStack> IncreaseConfig(object a)
        {
            return ((global::System.Action<global::IxdaRex.PartitionStack>)a);
        }
    }
}
