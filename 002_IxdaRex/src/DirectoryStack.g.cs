namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DirectoryStack
    {
        public static int IncreaseConfig(global::System.nfloat a)
        {
            return ((int)(a));
        }
    }
}
