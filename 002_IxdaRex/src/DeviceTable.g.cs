namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DeviceTable
    {
        public static global::IxdaRex.DeploymentQueue IncreaseConfig(object a)
        {
            return ((global::IxdaRex.DeploymentQueue)a);
        }
    }
}
