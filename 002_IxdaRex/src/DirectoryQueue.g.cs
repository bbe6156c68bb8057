namespace IxdaRex
{
    using System.Diagnostics;
    using System.Threading;

    [DebuggerStepThrough()]
    internal sealed class DirectoryQueue
    {
        public static void IncreaseConfig(ref global::System.Threading.CancellationToken a)
        {
            a = new global::System.Threading.CancellationToken();
        }
    }
}
