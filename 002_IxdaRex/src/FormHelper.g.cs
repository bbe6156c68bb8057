namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class FormHelper
    {
        public static float IncreaseConfig(global::System.nfloat a)
        {
            return ((float)(a));
        }
    }
}
