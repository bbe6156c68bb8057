namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ContextService
    {
        public static global::IxdaRex.LineSet IncreaseConfig(object a)
        {
            return ((global::IxdaRex.LineSet)a);
        }
    }
}
