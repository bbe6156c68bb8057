namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DriveEditor
    {
        public static global::IxdaRex.ContextAttribute IncreaseConfig(object a)
        {
            return ((global::IxdaRex.ContextAttribute)a);
        }
    }
}
