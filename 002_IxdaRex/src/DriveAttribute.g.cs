namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DriveAttribute
    {
        public static global::IxdaRex.ControlDesigner IncreaseConfig(object a)
        {
            return ((global::IxdaRex.ControlDesigner)a);
        }
    }
}
