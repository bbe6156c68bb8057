namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DialogEditor
    {
        public static global::System.nfloat IncreaseConfig(global::System.nfloat a, global::System.nfloat b)
        {
            return (a - b);
        }
    }
}
