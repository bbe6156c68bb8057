namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ConditionInfo
    {
        public static global::IxdaRex.StreamAttribute IncreaseConfig(object a)
        {
            return ((global::IxdaRex.StreamAttribute)a);
        }
    }
}
