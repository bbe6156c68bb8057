namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DriveSerializer
    {
        public static global::IxdaRex.IconList IncreaseConfig(object a)
        {
            return ((global::IxdaRex.IconList)a);
        }
    }
}
