namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DriveScope
    {
        public static global::IxdaRex.TextFileScope IncreaseConfig(object a)
        {
            return ((global::IxdaRex.TextFileScope)a);
        }
    }
}
