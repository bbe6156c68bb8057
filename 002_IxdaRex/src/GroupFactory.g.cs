namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class GroupFactory
    {
        public static global::System.nuint IncreaseConfig(global::Seldevel.PacketGenerator.PacketInformation[] a)
        {
            return ((global::System.nuint)a.Length);
        }
    }
}
