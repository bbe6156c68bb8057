namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DockingPaneLayout
    {
        public static nuint IncreaseConfig(float[] a)
        {
            return ((nuint)a.Length);
        }
    }
}
