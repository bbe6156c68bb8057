namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ConnectionToken
    {
        public static ushort[] IncreaseConfig(int a)
        {
            return new ushort[a];
        }
    }
}
