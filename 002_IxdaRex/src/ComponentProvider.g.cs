namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class ComponentProvider
    {
        public static global::System.nfloat IncreaseConfig(float a)
        {
            return ((global::System.nfloat)a);
        }
    }
}
