namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class FileSettings
    {
        public static global::IxdaRex.ActivityTree[] IncreaseConfig(int a)
        {
            return new global::IxdaRex.ActivityTree[a];
        }
    }
}
