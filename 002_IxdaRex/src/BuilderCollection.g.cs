namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class BuilderCollection
    {
        public static global::IxdaRex.DatabaseSerializer<global::IxdaRex.FunctionLayout> IncreaseConfig(object a)
        {
            return ((global::IxdaRex.DatabaseSerializer<global::IxdaRex.FunctionLayout>)a);
        }
    }
}
