namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class FileEventArgs
    {
        public static float[] IncreaseConfig(int a)
        {
            return new float[a];
        }
    }
}
