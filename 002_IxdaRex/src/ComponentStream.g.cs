namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ComponentStream
    {
        public static global::System.EventHandler<global::IxdaRex.ComponentResolver> IncreaseConfig(object a)
        {
            return ((global::System.EventHandler<global::IxdaRex.ComponentResolver>)a);
        }
    }
}
