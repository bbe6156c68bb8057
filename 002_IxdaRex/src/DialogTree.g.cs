namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DialogTree
    {
        public static void IncreaseConfig(ref global::System.DateTime a)
        {
            a = new global::System.DateTime();
        }
    }
}
