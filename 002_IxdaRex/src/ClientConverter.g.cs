namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ClientConverter
    {
        public static global::IxdaRex.DeviceStream IncreaseConfig(object a)
        {
            return ((global::IxdaRex.DeviceStream)a);
        }
    }
}
