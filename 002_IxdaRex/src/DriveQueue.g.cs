namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DriveQueue
    {
        public static global::System.RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(Seldevel.PacketGenerator.JavascriptPacketGen).TypeHandle;
        }
    }
}
