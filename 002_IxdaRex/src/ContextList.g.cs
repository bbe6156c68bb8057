namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ContextList
    {
        public static global::IxdaRex.DatabaseSerializer<global::IxdaRex.ProcessConverter> IncreaseConfig(object a)
        {
            return ((global::IxdaRex.DatabaseSerializer<global::IxdaRex.ProcessConverter>)a);
        }
    }
}
