namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class CommandToken
    {
        public static global::System.nuint IncreaseConfig(double[] a)
        {
            return ((global::System.nuint)a.Length);
        }
    }
}
