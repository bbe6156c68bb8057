namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DeviceAttribute
    {
        public static void IncreaseConfig(ref global::System.Nullable<bool> a)
        {
            a = new global::System.Nullable<bool>();
        }
    }
}
