namespace IxdaRex
{
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DockingPaneInfo
    {
        public static char[] IncreaseConfig(int a)
        {
            return new char[a];
        }
    }
}
