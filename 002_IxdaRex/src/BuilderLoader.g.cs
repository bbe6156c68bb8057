namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class BuilderLoader
    {
        public static global::IxdaRex.DriveProvider IncreaseConfig(object a)
        {
            return ((global::IxdaRex.DriveProvider)a);
        }
    }
}
