namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DriveConverter
    {
        public static global::IxdaRex.QueueProvider[] IncreaseConfig(int a)
        {
            return new global::IxdaRex.QueueProvider[a];
        }
    }
}
