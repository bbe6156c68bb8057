namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class CommandCollection
    {
        public static global::System.EventHandler<ushort> IncreaseConfig(object a)
        {
            return ((global::System.EventHandler<ushort>)a);
        }
    }
}
