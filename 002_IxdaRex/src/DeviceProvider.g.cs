namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DeviceProvider
    {
        public static global::System.Collections.IEnumerable IncreaseConfig(object a)
        {
            return ((global::System.Collections.IEnumerable)a);
        }
    }
}
