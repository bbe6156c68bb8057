namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DeploymentSettings
    {
        public static global::System.ComponentModel.PropertyChangedEventHandler IncreaseConfig(object a)
        {
            return ((global::System.ComponentModel.PropertyChangedEventHandler)a);
        }
    }
}
