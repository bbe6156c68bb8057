namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class CommandEventArgs
    {
        public static global::IxdaRex.DriveResolver IncreaseConfig(object a)
        {
            return ((global::IxdaRex.DriveResolver)a);
        }
    }
}
