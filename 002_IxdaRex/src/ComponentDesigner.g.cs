namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ComponentDesigner
    {
        public static global::IxdaRex.DeviceLayout[] IncreaseConfig(int a)
        {
            return new global::IxdaRex.DeviceLayout[a];
        }
    }
}
