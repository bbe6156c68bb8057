namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DeviceScope
    {
        public static global::System.AggregateException IncreaseConfig(object a)
        {
            return (a as global::System.AggregateException);
        }
    }
}
