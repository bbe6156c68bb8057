namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ConditionStack
    {
        public static global::IxdaRex.WindowSettings IncreaseConfig(object a)
        {
            return ((global::IxdaRex.WindowSettings)a);
        }
    }
}
