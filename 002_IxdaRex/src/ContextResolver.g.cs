namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ContextResolver
    {
        public static global::IxdaRex.OutlineEventArgs IncreaseConfig(object a)
        {
            return ((global::IxdaRex.OutlineEventArgs)a);
        }
    }
}
