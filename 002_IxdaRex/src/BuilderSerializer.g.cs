namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class BuilderSerializer
    {
        public static global::IxdaRex.ClientTree IncreaseConfig(object a)
        {
            return ((global::IxdaRex.ClientTree)a);
        }
    }
}
