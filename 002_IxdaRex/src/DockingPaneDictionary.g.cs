namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DockingPaneDictionary
    {
        public static global::System.nuint IncreaseConfig(global::Seldevel.PacketGenerator.PacketGenInfo[] a)
        {
            return ((global::System.nuint)a.Length);
        }
    }
}
