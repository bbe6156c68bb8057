namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DirectoryLoader
    {
        public static global::System.EventHandler<Seldevel.PacketGenerator.PacketInformation> IncreaseConfig(object a)
        {
            return ((global::System.EventHandler<Seldevel.PacketGenerator.PacketInformation>)a);
        }
    }
}
