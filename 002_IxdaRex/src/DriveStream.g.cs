namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DriveStream
    {
        public static string IncreaseConfig(string[] a)
        {
            return string.Concat(a);
        }
    }
}
