namespace IxdaRex
{
    using System;
    using System.Diagnostics;

    [DebuggerStepThrough()]
    internal sealed class DialogProvider
    {
        public static global::System.ArgumentException IncreaseConfig(object a)
        {
            return (a as global::System.ArgumentException);
        }
    }
}
