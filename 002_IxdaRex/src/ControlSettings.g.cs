namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ControlSettings
    {
        public static global::IxdaRex.VectorList IncreaseConfig(object a)
        {
            return ((global::IxdaRex.VectorList)a);
        }
    }
}
