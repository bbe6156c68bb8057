namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class BuilderFactory
    {
        public static bool IncreaseConfig(global::IxdaRex.FunctionHelper a, global::IxdaRex.FunctionHelper b)
        {
            return global::IxdaRex.FunctionHelper.RebuildControl(a, b);
        }
    }
}
