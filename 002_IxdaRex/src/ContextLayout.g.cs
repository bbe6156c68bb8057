namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ContextLayout
    {
        public static double[] IncreaseConfig(int a)
        {
            return new double[a];
        }
    }
}
