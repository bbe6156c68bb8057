namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ConditionLayout
    {
        public static global::IxdaRex.AspectLayout IncreaseConfig(object a)
        {
            return ((global::IxdaRex.AspectLayout)a);
        }
    }
}
