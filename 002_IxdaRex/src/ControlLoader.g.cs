namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ControlLoader
    {
        public static global::IxdaRex.AspectToken IncreaseConfig(object a)
        {
            return ((global::IxdaRex.AspectToken)a);
        }
    }
}
